/*
 * Shapes of the account replies: the AUTH login result with its expiry, device and day counts and
 * group, the NEWDEVICE and DELDEVICE statuses, and a pair holding a saved login.
 */
namespace _VelbeVia.Models
{
    /// <summary>
    /// Reply of AUTH.
    /// </summary>
    public class LoginViewModel
    {
        public string Status { get; set; }
        public bool IsExpired { get; set; }
        public string Devices { get; set; }
        public int RemainingDevices { get; set; }
        public int RemainingDays { get; set; }
        public string GroupName { get; set; }
    }

    /// <summary>
    /// Reply of NEWDEVICE.
    /// </summary>
    public class ResultAddDeviceViewModel
    {
        public string Status { get; set; }
    }

    /// <summary>
    /// Reply of DELDEVICE.
    /// </summary>
    public class ResultRemoveViewModel
    {
        /// <summary>
        /// RemoveDeviceWindow goes on to NEWDEVICE only when this is exactly "SUCCESS", case
        /// included.
        /// </summary>
        public string Status { get; set; }
    }

    public class UserAndPassword
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
