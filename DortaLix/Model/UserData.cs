/*
 * User record: title, email, login name and numeric id. The parameterless constructor leaves
 * strings null and UserId zero; the other sets all four.
 */
namespace DortaLix.Model
{
    public class UserData
    {
        public string Title { get; set; }
        public string Email { get; set; }
        public string LoginName { get; set; }
        public int UserId { get; set; }

        public UserData()
        {
        }

        public UserData(string title, string email, string loginName, int userId)
        {
            this.Title = title;
            this.Email = email;
            this.LoginName = loginName;
            this.UserId = userId;
        }
    }
}
