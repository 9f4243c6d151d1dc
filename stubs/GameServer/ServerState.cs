// Stand-in for the game's server: the state it keeps (accounts, guests, orders, SMS codes), in memory.
using System.Collections.Generic;

namespace GameServerStandIn
{
    public class ServerState
    {
        public Dictionary<string, User> Users = new Dictionary<string, User>();     // by uid
        public Dictionary<string, User> Guests = new Dictionary<string, User>();    // by device id
        public Dictionary<string, Order> Orders = new Dictionary<string, Order>();  // by order id
        public Dictionary<string, string> SmsCodes = new Dictionary<string, string>(); // mobile -> last code sent
        public HashSet<string> Devices = new HashSet<string>();
        public int NextUid = 10001;
        public int NextOrder = 1;
        public int NextCoupon = 1;
        public int SmsSent;
        public string ApkVersion;   // null: offer the version the client sends in App-Version
        public bool ApkForce;
        public int StartExp;        // EXP and coins a new account starts with (as a player who has learnt before)
        public int StartCoins;
    }

    public class User
    {
        public string Uid = "";
        public string Pauth = "";
        public string Account = "";      // login mode + ":" + sign-in code (or openid); "" for guests
        public string LoginType = "";
        public string DeviceId = "";
        public bool IsGuest;
        public string Nick = "";
        public string Sex = "1";
        public string Icon = "1";
        public string Birthday = "";
        public string Mobile = "";
        public int Coins;
        public int Exp;
        public int Privacy = 1;
        public string DueDate = "";      // "" never bought, "0" lifetime, else unix seconds
        public long TrialDue = -1;       // unix seconds the trial ends, -1 no trial
        public string HeadDress = "1";
        public List<string> HeadDresses = new List<string>();
        public List<string> UnlockedCities = new List<string>();
        public string LastDressCity = "";
        public HashSet<string> PlayDays = new HashSet<string>();
        public HashSet<int> BoughtProducts = new HashSet<int>();
        public Dictionary<string, TeachRecord> Teach = new Dictionary<string, TeachRecord>();         // by level id
        public Dictionary<string, ChallengeRecord> Challenge = new Dictionary<string, ChallengeRecord>(); // by exercise id
        public string TaskDay = "";
        public Dictionary<string, int> TaskStates = new Dictionary<string, int>();  // task id -> 0 open, 1 done, 2 reward taken
        public HashSet<int> LevelRewardsTaken = new HashSet<int>();
        public Dictionary<string, int> Dresses = new Dictionary<string, int>();     // "type:id" -> count not placed
        public HashSet<string> NewDresses = new HashSet<string>();                  // "type:id"
        public Dictionary<string, Dictionary<string, Land>> Cities = new Dictionary<string, Dictionary<string, Land>>(); // city -> land id -> land
        public List<Coupon> Coupons = new List<Coupon>();
    }

    public class TeachRecord
    {
        public int Type;
        public string ModuleId = "";
        public string LessonId = "";
        public int Index;
        public string LevelId = "";
        public int TopicCount;
        public string UpdateTime = "";
    }

    public class ChallengeRecord
    {
        public string Id = "";
        public int EnterCount;
        public int Score;
        public int TopicCount;
    }

    public class Land
    {
        public string LandId = "";
        public string HouseId = "";
        public string RoofId = "";
        public Dictionary<string, string> Decorate = new Dictionary<string, string>(); // slot -> decorate id
    }

    public class Coupon
    {
        public int Id;
        public string Title = "";
        public string Desc = "";
        public int Type;
        public int Value;
        public string ValidTime = "";   // yyyy-MM-dd, last valid day
        public bool Used;
    }

    public class Order
    {
        public string OrderId = "";
        public string Uid = "";
        public int ProductId;
        public string Channel = "";
        public int CouponId;
        public double Price;
        public bool Paid;
    }
}
