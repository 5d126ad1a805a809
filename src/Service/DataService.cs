/*
 * Wraps the API reads the app needs, each a GetAsync call with no parameters, plus two helpers
 * that reshape name strings.
 */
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
            // Takes the third dash-separated part up to its first dot, so a-b-de.png gives de;
            // fewer than three parts throws IndexOutOfRangeException.
            return input.Split('-')[2].Split('.')[0];
        }

        public string ReplaceDot(string input)
        {
            // Lazily matches through the first .img. only, so x.img.flag.png becomes
            // /Resources/img/flag.png; input without .img. comes back unchanged.
            var pattern = @"^.+?\.img\."; 
            var replacement = "/Resources/img/";

            var result = System.Text.RegularExpressions.Regex.Replace(input, pattern, replacement);
            return result;
        }

        public async Task<ServerResponse> FetchApp()
        {
            return await _service.GetAsync<ServerResponse>("GETAPPDETAILS&os=windows", null);
        }

        public async Task<FilesViewModel> Servers()
        {
            return await _service.GetAsync<FilesViewModel>("GETFILEDETAILS", null);
        }

        public async Task<Dictionary<string, OriginalItem>> GetFaqs()
        {
            return await _service.GetAsync<Dictionary<string, OriginalItem>>("GETFAQ", null);
        }
    }
}
