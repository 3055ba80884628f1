using System.ComponentModel.DataAnnotations;

namespace PantheonApi.SyncApi.ViewModels
{
    public class NewUserViewModel
    {
        [Required]
        public string Username { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
