using System;

namespace UserProfile
{
    /// <summary>
    /// A rental that started at RentTime and lasts RentDuration.
    /// </summary>
    [Serializable]
    public class RentInfo
    {
        public DateTime RentTime;
        public TimeSpan RentDuration;

        public bool IsRentAvailabale
        {
            get { return RentTime + RentDuration > DateTime.Now; }
        }
    }
}
