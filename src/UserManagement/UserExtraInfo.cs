using System;

namespace UserManagement
{
    /// <summary>
    /// Profile details kept on the server; sex is -1 unset, 0 male, 1 female.
    /// </summary>
    [Serializable]
    public class UserExtraInfo
    {
        public string name;
        public string familyName;
        public string email;
        public string mobile;
        public int sex = -1;
    }
}
