using System.Threading.Tasks;
using System.Windows;
using _VelbeVia.Models;
using System.Collections.Generic;

namespace _VelbeVia.Service
{
    public class DataService
    {
        public event RoutedEventHandler Click;

        private readonly ApiService _service = new ApiService();

        public string CountryName(string input)
        {
            var b = input.Split('-')[2].Split('.')[0];
            return b;
        }

        public string ReplaceDot(string input)
        {
            var pattern = @"^.+?\.img\."; 
            var replacement = "/Resources/img/";

            var result = System.Text.RegularExpressions.Regex.Replace(input, pattern, replacement);
            return result;
        }

        public async Task<ServerResponse> FetchApp()
        {
            var apiResponse = await _service.GetAsync<ServerResponse>("GETAPPDETAILS&os=windows", null);
            return apiResponse;
        }

        public async Task<FilesViewModel> Servers()
        {
            var apiResponse = await _service.GetAsync<FilesViewModel>("GETFILEDETAILS", null);
            return apiResponse;
        }

        public async Task<Dictionary<string, OriginalItem>> GetFaqs()
        {
            var query = await _service.GetAsync<Dictionary<string, OriginalItem>>("GETFAQ", null);
            return query;
        }
    }
}
