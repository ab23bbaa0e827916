using System;

namespace UserManagement
{
    /// <summary>
    /// The server's user reply (login, package-sold, add-score); field names match the JSON keys.
    /// </summary>
    [Serializable]
    public class UserData
    {
        public string access_token;
        public int userId;
        public int region;
        public int balance;
        public int score;
    }
}
