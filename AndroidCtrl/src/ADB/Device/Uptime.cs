/*
 * Immutable record of device uptime figures: day counts and the user count are integers, while
 * time and load values are strings kept exactly as passed to the constructor.
 */
namespace AndroidCtrl.ADB.Device
{
    public class Uptime : IUptime
    {
        /// <summary>
        /// Stores every argument without checks, so null strings or negative counts are kept as
        /// given.
        /// </summary>
        public Uptime(int days, string time, int idleDays, string idleTime, int sleepDays, string sleepTime, int users, string load)
        {
            Days = days;
            IdleDays = idleDays;
            IdleTime = idleTime;
            Load = load;
            SleepDays = sleepDays;
            SleepTime = sleepTime;
            Time = time;
            Users = users;
        }

        public int Days {
            get;
        }
        public int IdleDays {
            get;
        }
        public string IdleTime {
            get;
        }
        public string Load {
            get;
        }
        public int SleepDays {
            get;
        }
        public string SleepTime {
            get;
        }
        public string Time {
            get;
        }
        public int Users {
            get;
        }
    }
}
