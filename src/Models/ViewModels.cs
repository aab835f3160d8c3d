/*
 * Binding shapes for the login form, the OTP request and research listings. ResearchDto's
 * PascalCase names are the keys clients read, such as ResId in the doctor research list.
 */
namespace SRPA.Models
{
    using System.ComponentModel.DataAnnotations;

    public class LoginViewModel
    {
        /// <summary>
        /// A missing or empty value fails validation with a message such as "The Password field is
        /// required."
        /// </summary>
        [Required]
        public string Email { get; set; }
        [Required]
        public string Password { get; set; }
    }

    public class otpmodel
    {
        public string Email { get; set; }
    }

    public class ResearchDto
    {
        public int ResId { get; set; }
        public string DocNid { get; set; }
        public string ResName { get; set; }
        public string ResLocation { get; set; }
        public string ResUrl { get; set; }
        public string ResJourlname { get; set; }
        public decimal ResIfactor { get; set; }
        public string ResIssn { get; set; }
        public decimal ResQ { get; set; }
    }
}
