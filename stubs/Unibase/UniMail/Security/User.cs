namespace UniMail.Security
{
    /// <summary>Stand-in (UniMail library): the mail account a mail provider signs in with.</summary>
    public class User
    {
        public User(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public string Password { get; }
    }
}
