// Stand-in for the game's server: the request handlers. Each answer is computed from the fields sent,
// the stored state and the catalogue (catalogue.json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        private Reply Dispatch(string route, Fields f)
        {
            switch (route)
            {
                case "init/getPrivacy": return Ok(Cat("privacy"));
                case "page/versionUpdate": return VersionUpdate();
                case "page/Start_ads": return Ok(Cat("start_ads"));
                case "page/NavigationSwitch": return Ok(Cat("navigation"));
                case "page/Home_pop_ads": return Ok(Cat("home_ads"));
                case "page/ParentCenter2": return Ok(Cat("parent_center"));
                case "page/Discovery": return Ok(Cat("discovery"));
                case "page/upgradePopup": return Ok(Cat("upgrade_popups"));
                case "order/interface1": return Ok(Cat("pay_interfaces"));
                case "report/getIcon": return Ok(Cat("icons"));

                case "user/Login": return Login(f);
                case "user/BindMobile": return BindMobile(f, true);
                case "user/UnbindMobile": return BindMobile(f, false);
                case "SMS/SendBindCode": return SendBindCode(f);

                case "info/getUserInfo": return GetUserInfo(f);
                case "info/getTempUserInfo": return GetTempUserInfo(f);
                case "info/setUserInfo": return SetUserInfo(f);
                case "info/setdevice": return SetDevice(f);
                case "info/updatePrivacy": return UpdatePrivacy(f);
                case "info/getCouponList": return GetCouponList(f);
                case "info/getUserHeadDress": return GetUserHeadDress(f);
                case "info/getCoinOnTestServer": return AddTestCoins(f);

                case "order/getProductInfo": return GetProductInfo(f);
                case "order/IsPayThisSection": return IsPayThisSection(f, false);
                case "order/TempUserIsPayThisSection": return IsPayThisSection(f, true);
                case "order/OrderHasBeenPaid": return CheckOrder(null, f["orderid"]);
                case "order/ApplePayValidate": return CheckOrder(f, f["orderid"]);
                case "order/interface12": return CheckOrder(f, f["purchaseToken"]);

                case "report/getAllTeachStudyRecord": return GetTeachRecords(f);
                case "report/setTeachStudyRecord": return SetTeachRecord(f);
                case "report/setMoreTeachStudyRecord": return SetMoreTeachRecords(f);
                case "report/getChallengeStudyRecord": return GetChallengeRecords(f);
                case "report/setChallengeStudyRecord": return SetChallengeRecord(f);

                case "task/index": return TaskIndex(f);
                case "task/getReward": return TaskReward(f);
                case "task/getAllReward": return TaskAllReward(f);
                case "task/rewardLevelRecord": return LevelRewardRecord(f);
                case "task/getLevelReward": return LevelReward(f);

                case "exchange/getHeadDress": return BuyHeadDress(f);
                case "exchange/useHeadDress": return UseHeadDress(f);

                case "mathsWorld/unlockCity": return UnlockCity(f);
                case "mathsWorld/getCityInfo": return GetCityInfo(f);
                case "mathsWorld/getUserMathWorldDress": return GetDresses(f);
                case "mathsWorld/coinBuyDress": return BuyDress(f);
                case "mathsWorld/changeNewType": return ClearNewDress(f);
                case "mathsWorld/uploadCityInfo": return UploadLand(f);
            }
            if (route.StartsWith("order/interface") || route == "order/ApplePay")
            {
                return CreateOrder(f, route.Substring(6));
            }
            return Fail("未知请求");
        }

        // ---- accounts ----

        private User Auth(Fields f, out Reply error)
        {
            error = null;
            string pauth = f["pauth"];
            if (pauth.Length == 0)
            {
                error = Fail("未登录", NoLogin);
                return null;
            }
            User u = State.Users.Values.FirstOrDefault(x => x.Pauth == pauth);
            if (u == null)
            {
                error = Fail("登录已失效，请重新登录", PauthError);
                return null;
            }
            _who = u.Uid;
            return u;
        }

        private User Guest(string deviceId)
        {
            if (!State.Guests.TryGetValue(deviceId, out User g))
            {
                g = NewUser();
                g.IsGuest = true;
                g.DeviceId = deviceId;
                State.Guests[deviceId] = g;
                Note("new guest for device " + deviceId);
            }
            _who = "guest:" + deviceId;
            return g;
        }

        private User NewUser()
        {
            User u = new User();
            u.Coins = (int)_cat["rewards"]["new_user_coin"] + State.StartCoins;
            u.Exp = State.StartExp;
            foreach (KeyValuePair<string, JsonNode> hd in _cat["head_dresses"].AsObject())
            {
                if ((int)hd.Value == 0)
                {
                    u.HeadDresses.Add(hd.Key);
                }
            }
            return u;
        }

        private Reply Login(Fields f)
        {
            string mode = f["login_mode"];
            string key = mode == "weixin" ? f["code"] : f["openid"];
            if ((mode != "weixin" && mode != "qq" && mode != "huawei") || key.Length == 0)
            {
                return Fail("登录失败");
            }
            string account = mode + ":" + key;
            User u = State.Users.Values.FirstOrDefault(x => x.Account == account);
            if (u == null)
            {
                u = NewUser();
                u.Uid = (State.NextUid++).ToString();
                u.Account = account;
                u.Pauth = Hex(MD5.HashData(Encoding.UTF8.GetBytes(account + "|" + u.Uid))).Substring(0, 24);
                foreach (JsonNode t in _cat["coupon_templates"].AsArray())
                {
                    u.Coupons.Add(new Coupon
                    {
                        Id = State.NextCoupon++,
                        Title = (string)t["title"],
                        Desc = (string)t["desc"],
                        Type = (int)t["coupon_type"],
                        Value = (int)t["coupon_value"],
                        ValidTime = DateTime.Now.AddDays((int)t["valid_days"]).ToString("yyyy-MM-dd"),
                    });
                }
                State.Users[u.Uid] = u;
                Note("new account uid=" + u.Uid + " for " + account + ", pauth " + u.Pauth);
            }
            u.LoginType = mode;
            u.DeviceId = f["device_id"];
            _who = u.Uid;
            JsonObject data = UserData(u);
            data["pauth"] = u.Pauth;
            data["uid"] = u.Uid;
            data["commondata"]["pauth"] = u.Pauth;
            return Ok(data, "登录成功");
        }

        private JsonObject UserData(User u)
        {
            u.PlayDays.Add(Today());
            JsonObject common = new JsonObject
            {
                ["uid"] = u.IsGuest ? "" : u.Uid,
                ["nick"] = u.Nick,
                ["sex"] = u.Sex,
                ["usericon"] = u.Icon,
                ["birthday"] = u.Birthday,
                ["lastlogintype"] = u.LoginType,
                ["phonenumber"] = "",
                ["qqnumber"] = "",
                ["wechatname"] = "",
                ["bind_mobile"] = Mask(u.Mobile),
            };
            JsonObject game = new JsonObject
            {
                ["due_date"] = u.DueDate,
                ["coin_total"] = u.Coins,
                ["exp"] = u.Exp,
                ["play_days"] = u.PlayDays.Count,
                ["last_dress_cityid"] = u.LastDressCity,
                ["unlocked_city"] = Strings(u.UnlockedCities),
                ["head_dress"] = u.HeadDress,
                ["privacy"] = u.Privacy,
                ["experience_due_date"] = u.TrialDue,
                ["is_in_experiencedate"] = InTrial(u),
            };
            return new JsonObject { ["commondata"] = common, ["gameinfo"] = game };
        }

        private Reply GetUserInfo(Fields f)
        {
            if (f["pauth"].Length == 0)
            {
                return Fail("未登录", NoLogin);
            }
            User u = Auth(f, out Reply err);
            return u == null ? err : Ok(UserData(u));
        }

        private Reply GetTempUserInfo(Fields f)
        {
            if (f["device_id"].Length == 0)
            {
                return Fail("缺少设备号");
            }
            return Ok(UserData(Guest(f["device_id"])));
        }

        private Reply SetUserInfo(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            if (f.Has("nick")) u.Nick = f["nick"];
            if (f.Has("birth")) u.Birthday = f["birth"];
            if (f.Has("sex")) u.Sex = f["sex"];
            if (f.Has("usericon")) u.Icon = f["usericon"];
            Note("profile " + u.Uid + ": nick=" + u.Nick + " birth=" + u.Birthday + " sex=" + u.Sex + " icon=" + u.Icon);
            return Ok(new JsonObject { ["nick"] = u.Nick, ["birth"] = u.Birthday, ["sex"] = u.Sex, ["usericon"] = u.Icon }, "修改成功");
        }

        private Reply SetDevice(Fields f)
        {
            if (f["device_id"].Length == 0)
            {
                return Fail("缺少设备号");
            }
            State.Devices.Add(f["device_id"]);
            _who = "device:" + f["device_id"];
            return Ok(new JsonObject());
        }

        private Reply UpdatePrivacy(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            u.Privacy = f["privacy"] == "1" ? 1 : 0;
            Note("privacy push " + u.Uid + " = " + u.Privacy);
            return Ok(new JsonObject { ["privacy"] = u.Privacy });
        }

        private Reply AddTestCoins(Fields f)
        {
            if (!State.Users.TryGetValue(f["uid"], out User u) || !int.TryParse(f["coin"], out int coin) || coin <= 0)
            {
                return Fail("参数错误");
            }
            _who = u.Uid;
            AddCoins(u, coin);
            return Ok(new JsonObject { ["coin_total"] = u.Coins });
        }

        // ---- mobile binding ----

        private static bool IsMobile(string s)
        {
            return Regex.IsMatch(s, @"^1\d{10}$");
        }

        private Reply SendBindCode(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            string mobile = f["mobile"];
            if (!IsMobile(mobile)) return Fail("手机号格式不正确");
            if (f["type"] == "1" && u.Mobile.Length > 0) return Fail("已绑定手机号");
            if (f["type"] == "2" && u.Mobile != mobile) return Fail("手机号与绑定的不一致");
            State.SmsSent++;
            byte[] h = MD5.HashData(Encoding.UTF8.GetBytes(mobile + "#" + State.SmsSent));
            string code = (100000 + BitConverter.ToUInt32(h, 0) % 900000).ToString();
            State.SmsCodes[mobile] = code;
            Console.WriteLine("[sms] to " + mobile + ": verification code " + code);
            return Ok(new JsonObject(), "验证码已发送");
        }

        private Reply BindMobile(Fields f, bool bind)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            string mobile = f["mobile"];
            if (!IsMobile(mobile)) return Fail("手机号格式不正确");
            if (!State.SmsCodes.TryGetValue(mobile, out string code) || code != f["mobile_code"]) return Fail("验证码错误");
            if (bind)
            {
                if (u.Mobile.Length > 0) return Fail("已绑定手机号");
                if (State.Users.Values.Any(x => x.Mobile == mobile)) return Fail("该手机号已绑定其他账号");
                u.Mobile = mobile;
            }
            else
            {
                if (u.Mobile != mobile) return Fail("手机号与绑定的不一致");
                u.Mobile = "";
            }
            State.SmsCodes.Remove(mobile);
            Note("mobile " + u.Uid + " = " + (u.Mobile.Length == 0 ? "(none)" : u.Mobile));
            return Ok(new JsonObject { ["mobile"] = Mask(u.Mobile) }, bind ? "绑定成功" : "解绑成功");
        }

        private static string Mask(string mobile)
        {
            return mobile.Length == 11 ? mobile.Substring(0, 3) + "****" + mobile.Substring(7) : mobile;
        }

        // ---- products, purchase checks, orders ----

        private Reply GetProductInfo(Fields f)
        {
            User u = null;
            if (f["pauth"].Length > 0)
            {
                u = Auth(f, out Reply err);
                if (u == null) return err;
            }
            else if (f["device_id"].Length > 0)
            {
                u = Guest(f["device_id"]);
            }
            JsonArray list = new JsonArray();
            foreach (JsonNode p in _cat["products"].AsArray())
            {
                int id = (int)p["productid"];
                int days = (int)p["days"];
                double price = (double)p["price"];
                double present = (double)p["present_price"];
                string due = days == 0 ? "0" : NewDueDate(u?.DueDate ?? "", days);
                list.Add(new JsonObject
                {
                    ["productid"] = id,
                    ["title"] = (string)p["title"],
                    ["due_date"] = due,
                    ["due_date_label"] = days == 0 ? "永久有效" : DateTimeOffset.FromUnixTimeSeconds(long.Parse(due)).LocalDateTime.ToString("yyyy年MM月dd日") + "到期",
                    ["price"] = price,
                    ["price_label"] = "￥" + price.ToString("0.00", CultureInfo.InvariantCulture),
                    ["present_price"] = present,
                    ["present_price_label"] = "￥" + present.ToString("0.00", CultureInfo.InvariantCulture),
                    ["is_buy"] = u != null && u.BoughtProducts.Contains(id) ? 1 : 0,
                    ["permission_buy"] = u == null || u.DueDate != "0",
                    ["is_coupon"] = (bool)p["is_coupon"],
                });
            }
            return Ok(list);
        }

        /// <summary>Due date after buying `days` more: from the later of now and the current due date.</summary>
        private static string NewDueDate(string current, int days)
        {
            long now = DateTimeOffset.Now.ToUnixTimeSeconds();
            long from = long.TryParse(current, out long cur) && cur > now ? cur : now;
            return (from + days * 86400L).ToString();
        }

        /// <summary>1 paid and valid, -1 expired, 0 never bought.</summary>
        private static int Purchase(User u)
        {
            if (u.DueDate.Length == 0) return 0;
            if (u.DueDate == "0") return 1;
            return long.Parse(u.DueDate) >= DateTimeOffset.Now.ToUnixTimeSeconds() ? 1 : -1;
        }

        private static bool InTrial(User u)
        {
            return u.TrialDue > DateTimeOffset.Now.ToUnixTimeSeconds();
        }

        private Reply IsPayThisSection(Fields f, bool guest)
        {
            User u;
            if (guest)
            {
                if (f["device_id"].Length == 0) return Fail("缺少设备号");
                u = Guest(f["device_id"]);
            }
            else
            {
                u = Auth(f, out Reply err);
                if (u == null) return err;
            }
            int purchase = Purchase(u);
            return Ok(new JsonObject
            {
                ["purchase"] = purchase,
                ["experience"] = new JsonObject { ["is_in_experiencedate"] = InTrial(u), ["experience_due_date"] = u.TrialDue },
                ["is_pop"] = purchase == -1 ? 1 : 0,
            });
        }

        private Reply CreateOrder(Fields f, string channel)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            JsonNode p = _cat["products"].AsArray().FirstOrDefault(x => ((int)x["productid"]).ToString() == f["productid"]);
            if (p == null) return Fail("商品不存在");
            int.TryParse(f["couponid"], out int couponId);
            double price = (double)p["present_price"];
            if (couponId > 0)
            {
                Coupon c = u.Coupons.FirstOrDefault(x => x.Id == couponId);
                if (c == null || c.Used || !(bool)p["is_coupon"] || string.CompareOrdinal(c.ValidTime, Today()) < 0) return Fail("优惠券不可用");
                price = Math.Max(0.01, price - c.Value);
            }
            Order o = new Order { OrderId = "O" + (State.NextOrder++).ToString("D6"), Uid = u.Uid, ProductId = (int)p["productid"], Channel = channel, CouponId = couponId, Price = Math.Round(price, 2) };
            string priceStr = o.Price.ToString("0.00", CultureInfo.InvariantCulture);
            JsonObject info = new JsonObject { ["orderid"] = o.OrderId, ["productid"] = o.ProductId.ToString(), ["price"] = priceStr };
            JsonObject data;
            switch (channel)
            {
                case "interface4":
                case "interface6":
                    data = new JsonObject { ["orderid"] = o.OrderId, ["payinfo"] = "orderid=" + o.OrderId + "&productid=" + o.ProductId + "&price=" + priceStr };
                    break;
                case "interface2":
                case "interface7":
                case "interface9":
                case "interface13":
                case "interface14":
                    data = new JsonObject { ["orderid"] = o.OrderId, ["payinfo"] = info };
                    break;
                case "interface3":
                    string codeUrl = BaseUrl + "/pay/qr?orderid=" + o.OrderId;
                    data = new JsonObject { ["orderid"] = o.OrderId, ["code_url"] = codeUrl, ["sign"] = CustomEncryption.MD5Translation.SignWXCodeInterUrl(codeUrl), ["price"] = Math.Round(o.Price * 100).ToString(CultureInfo.InvariantCulture) };  // QR price in cents
                    break;
                case "interface11":
                case "ApplePay":
                    data = new JsonObject { ["orderinfo"] = info };
                    break;
                default:
                    return Fail("不支持的支付方式");
            }
            State.Orders[o.OrderId] = o;
            Note("order " + o.OrderId + " uid=" + u.Uid + " product=" + o.ProductId + " via " + channel + " price=" + priceStr + " coupon=" + couponId + " (unpaid)");
            return Ok(data);
        }

        /// <summary>Answers AlreadyPayed only for an order a test marked paid; with fields, the order must be the caller's.</summary>
        private Reply CheckOrder(Fields f, string orderId)
        {
            if (f != null)
            {
                User u = Auth(f, out Reply err);
                if (u == null) return err;
            }
            if (!State.Orders.TryGetValue(orderId, out Order o) || (f != null && o.Uid != _who))
            {
                return Fail("订单不存在");
            }
            if (f == null)
            {
                _who = o.Uid;
            }
            return o.Paid ? new Reply { Status = AlreadyPayed, Msg = "已支付", Data = new JsonObject { ["orderid"] = o.OrderId } } : Fail("订单未支付");
        }

        private void PayOrder(Order o)
        {
            User u = State.Users[o.Uid];
            JsonNode p = _cat["products"].AsArray().First(x => (int)x["productid"] == o.ProductId);
            int days = (int)p["days"];
            o.Paid = true;
            if (u.DueDate != "0")
            {
                u.DueDate = days == 0 ? "0" : NewDueDate(u.DueDate, days);
            }
            u.BoughtProducts.Add(o.ProductId);
            Coupon c = u.Coupons.FirstOrDefault(x => x.Id == o.CouponId);
            if (c != null)
            {
                c.Used = true;
            }
            Note("order " + o.OrderId + " marked paid: uid=" + u.Uid + " due_date=" + u.DueDate);
        }

        private Reply GetCouponList(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            JsonArray list = new JsonArray();
            foreach (Coupon c in u.Coupons)
            {
                list.Add(new JsonObject
                {
                    ["id"] = c.Id,
                    ["uid"] = u.Uid,
                    ["title"] = c.Title,
                    ["desc"] = c.Desc,
                    ["coupon_type"] = c.Type,
                    ["coupon_value"] = c.Value,
                    ["valid_time"] = c.ValidTime,
                    ["is_use"] = c.Used ? "1" : "0",
                    ["is_valid"] = c.Used ? 0 : string.CompareOrdinal(c.ValidTime, Today()) >= 0 ? 1 : 2,
                });
            }
            return Ok(list);
        }

        // ---- study records ----

        private static JsonObject TeachJson(TeachRecord r)
        {
            return new JsonObject
            {
                ["type"] = r.Type,
                ["module_id"] = r.ModuleId,
                ["lesson_id"] = r.LessonId,
                ["index"] = r.Index,
                ["level_id"] = r.LevelId,
                ["topic_count"] = r.TopicCount,
                ["update_time"] = r.UpdateTime,
            };
        }

        private Reply GetTeachRecords(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            return Ok(new JsonArray(u.Teach.Values.Select(r => (JsonNode)TeachJson(r)).ToArray()));
        }

        private Reply SetTeachRecord(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            if (f["level_id"].Length == 0) return Fail("缺少关卡");
            bool first = !u.Teach.ContainsKey(f["level_id"]);
            int.TryParse(f["type"], out int type);
            int.TryParse(f["index"], out int index);
            int.TryParse(f["topic_count"], out int topics);
            u.Teach[f["level_id"]] = new TeachRecord { Type = type, ModuleId = f["module_id"], LessonId = f["lesson_id"], Index = index, LevelId = f["level_id"], TopicCount = topics, UpdateTime = f["update_time"] };
            Note("teach record " + u.Uid + " level " + f["level_id"] + (first ? " (first pass)" : " (again)"));
            if (first)
            {
                AddCoins(u, (int)_cat["rewards"]["teach_first_pass_coin"]);
                // A video record (type 1) earns coins only, as the game's video screen reckons it.
                if (type != 1)
                {
                    u.Exp += (int)_cat["rewards"]["teach_first_pass_exp"];
                    Note("exp " + u.Uid + " = " + u.Exp + " (level " + UserLevel(u) + ")");
                }
            }
            TaskEvent(u, "teach");
            return Ok(new JsonObject { ["coin_total"] = u.Coins, ["exp"] = u.Exp });
        }

        private Reply SetMoreTeachRecords(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            JsonArray list;
            try
            {
                list = JsonNode.Parse(f["data"]).AsArray();
            }
            catch (Exception)
            {
                return Fail("数据格式错误");
            }
            foreach (JsonNode n in list)
            {
                TeachRecord r = new TeachRecord
                {
                    Type = Int(n["type"]),
                    ModuleId = Str(n["module_id"]),
                    LessonId = Str(n["lesson_id"]),
                    Index = Int(n["index"]),
                    LevelId = Str(n["level_id"]),
                    TopicCount = Int(n["topic_count"]),
                    UpdateTime = Str(n["update_time"]),
                };
                if (r.LevelId.Length > 0)
                {
                    u.Teach[r.LevelId] = r;
                }
            }
            Note("teach records " + u.Uid + ": " + u.Teach.Count + " levels stored");
            return GetTeachRecords(f);
        }

        private Reply GetChallengeRecords(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            JsonArray list = new JsonArray();
            foreach (ChallengeRecord r in u.Challenge.Values)
            {
                list.Add(new JsonObject { ["id"] = r.Id, ["enter_count"] = r.EnterCount, ["history_score"] = r.Score, ["history_topic_count"] = r.TopicCount });
            }
            return Ok(list);
        }

        private Reply SetChallengeRecord(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            string id = f["id"];
            if (id.Length == 0) return Fail("缺少挑战");
            if (!u.Challenge.TryGetValue(id, out ChallengeRecord r))
            {
                r = new ChallengeRecord { Id = id };
                u.Challenge[id] = r;
            }
            int.TryParse(f["score"], out int score);
            int.TryParse(f["topic_count"], out int topics);
            r.EnterCount++;
            r.Score = Math.Max(r.Score, score);
            r.TopicCount += topics;
            Note("challenge record " + u.Uid + " " + id + ": score " + score + " best " + r.Score + " passed=" + f["passed"]);
            if (f["passed"] == "1")
            {
                AddCoins(u, (int)_cat["rewards"]["exercise_pass_coin"]);
            }
            TaskEvent(u, "exercise");
            return Ok(new JsonObject { ["id"] = id, ["coin_total"] = u.Coins, ["history_score"] = r.Score, ["history_topic_count"] = r.TopicCount, ["enter_count"] = r.EnterCount });
        }

        // ---- daily tasks and level rewards ----

        private void ResetTasks(User u)
        {
            if (u.TaskDay != Today())
            {
                u.TaskDay = Today();
                u.TaskStates.Clear();
                foreach (JsonNode t in _cat["tasks"].AsArray())
                {
                    u.TaskStates[(string)t["id"]] = 0;
                }
            }
        }

        /// <summary>The player did something: today's open tasks of that event become finished.</summary>
        private void TaskEvent(User u, string ev)
        {
            ResetTasks(u);
            foreach (JsonNode t in _cat["tasks"].AsArray())
            {
                string id = (string)t["id"];
                if ((string)t["event"] == ev && u.TaskStates[id] == 0)
                {
                    u.TaskStates[id] = 1;
                    Note("task " + id + " of " + u.Uid + " finished (" + ev + ")");
                }
            }
        }

        private Reply TaskIndex(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            ResetTasks(u);
            JsonArray list = new JsonArray();
            foreach (JsonNode t in _cat["tasks"].AsArray())
            {
                list.Add(new JsonObject
                {
                    ["id"] = (string)t["id"],
                    ["desc"] = (string)t["desc"],
                    ["coin_reward"] = (int)t["coin_reward"],
                    ["task_state"] = u.TaskStates[(string)t["id"]],
                    ["task_type"] = (int)t["task_type"],
                });
            }
            return Ok(new JsonObject { ["task_list"] = list, ["waitget_levelreward"] = WaitingLevels(u).Count > 0 });
        }

        private Reply TaskReward(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            ResetTasks(u);
            string id = f["id"];
            JsonNode t = _cat["tasks"].AsArray().FirstOrDefault(x => (string)x["id"] == id);
            if (t == null) return Fail("任务不存在");
            if (u.TaskStates[id] == 0) return Fail("任务还没有完成");
            if (u.TaskStates[id] == 2) return Fail("奖励已经领取过了");
            u.TaskStates[id] = 2;
            Note("task " + id + " reward taken by " + u.Uid);
            AddCoins(u, (int)t["coin_reward"]);
            return Ok(new JsonObject { ["id"] = id, ["coin_total"] = u.Coins });
        }

        private Reply TaskAllReward(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            ResetTasks(u);
            JsonArray ids = new JsonArray();
            foreach (JsonNode t in _cat["tasks"].AsArray())
            {
                string id = (string)t["id"];
                if (u.TaskStates[id] == 1)
                {
                    u.TaskStates[id] = 2;
                    ids.Add(id);
                    Note("task " + id + " reward taken by " + u.Uid);
                    AddCoins(u, (int)t["coin_reward"]);
                }
            }
            return Ok(new JsonObject { ["task_id_array"] = ids, ["coin_total"] = u.Coins });
        }

        private int UserLevel(User u)
        {
            int level = 0;
            foreach (JsonNode l in _cat["levels"].AsArray())
            {
                if (u.Exp >= (int)l["exp"] && (int)l["level"] > level)
                {
                    level = (int)l["level"];
                }
            }
            return level;
        }

        private static bool HasReward(JsonNode l)
        {
            return (int)l["coin"] > 0 || l["item_type"] != null;
        }

        private List<int> WaitingLevels(User u)
        {
            int level = UserLevel(u);
            return _cat["levels"].AsArray().Where(l => HasReward(l) && (int)l["level"] <= level && !u.LevelRewardsTaken.Contains((int)l["level"]))
                .Select(l => (int)l["level"]).ToList();
        }

        private Reply LevelRewardRecord(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            return Ok(new JsonObject
            {
                ["haveget_level_reward"] = new JsonArray(u.LevelRewardsTaken.OrderBy(x => x).Select(x => (JsonNode)x).ToArray()),
                ["waitget_level_reward"] = new JsonArray(WaitingLevels(u).Select(x => (JsonNode)x).ToArray()),
            });
        }

        private Reply LevelReward(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            int.TryParse(f["level"], out int level);
            JsonNode l = _cat["levels"].AsArray().FirstOrDefault(x => (int)x["level"] == level);
            if (l == null || !HasReward(l)) return Fail("该等级没有奖励");
            if (level > UserLevel(u)) return Fail("等级不够哦，快去学习吧");
            if (u.LevelRewardsTaken.Contains(level)) return Fail("已领取");
            u.LevelRewardsTaken.Add(level);
            Note("level " + level + " reward taken by " + u.Uid);
            if ((int)l["coin"] > 0)
            {
                AddCoins(u, (int)l["coin"]);
            }
            else if ((string)l["item_type"] == "HeadDress")
            {
                GiveHeadDress(u, (string)l["item_id"]);
            }
            else
            {
                GiveDress(u, DressKey(DressTypeId((string)l["item_type"]), (string)l["item_id"]), 1);
            }
            return Ok(new JsonObject { ["level"] = level, ["coin_total"] = u.Coins });
        }

        // ---- coins and head dresses ----

        private static void AddCoins(User u, int amount)
        {
            u.Coins += amount;
            Note("coins " + (u.IsGuest ? "guest" : u.Uid) + " " + (amount >= 0 ? "+" : "") + amount + " = " + u.Coins);
        }

        private void GiveHeadDress(User u, string id)
        {
            if (!u.HeadDresses.Contains(id))
            {
                u.HeadDresses.Insert(0, id);
                Note("head dress " + id + " given to " + u.Uid);
            }
        }

        private Reply GetUserHeadDress(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            return Ok(new JsonObject { ["have_head_dress"] = Strings(u.HeadDresses), ["coin_total"] = u.Coins });
        }

        private Reply BuyHeadDress(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            string id = f["head_dress"];
            JsonNode priceNode = _cat["head_dresses"][id];
            if (priceNode == null) return Fail("头像框不存在");
            int price = (int)priceNode;
            if (price < 0) return Fail("非卖品");
            if (u.HeadDresses.Contains(id)) return Fail("已经拥有该头像框");
            if (u.Coins < price) return Fail("金币不足");
            AddCoins(u, -price);
            GiveHeadDress(u, id);
            if (price > 0)
            {
                TaskEvent(u, "cost");
            }
            return Ok(new JsonObject { ["head_dress"] = id, ["coin_total"] = u.Coins }, "兑换成功");
        }

        private Reply UseHeadDress(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            string id = f["head_dress"];
            if (!u.HeadDresses.Contains(id)) return Fail("还没有这个头像框");
            u.HeadDress = id;
            Note("head dress worn by " + u.Uid + " = " + id);
            return Ok(new JsonObject { ["head_dress"] = id }, "装扮成功");
        }

        // ---- math world ----

        private int DressTypeId(string typeName)
        {
            return (int)_cat["dress_type_ids"][typeName];
        }

        private static string DressKey(int type, string id)
        {
            return type + ":" + id;
        }

        private static JsonObject DressJson(User u, string key)
        {
            int colon = key.IndexOf(':');
            u.Dresses.TryGetValue(key, out int count);
            return new JsonObject { ["dress_type"] = int.Parse(key.Substring(0, colon)), ["id"] = key.Substring(colon + 1), ["count"] = count };
        }

        private void GiveDress(User u, string key, int count)
        {
            u.Dresses.TryGetValue(key, out int have);
            u.Dresses[key] = have + count;
            u.NewDresses.Add(key);
            Note("dress " + key + " +" + count + " for " + u.Uid + " = " + u.Dresses[key]);
        }

        private Reply UnlockCity(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            string city = f["cityid"];
            JsonNode need = _cat["cities"][city];
            if (need == null || (int)need < 0) return Fail("城市暂未开放");
            if (UserLevel(u) < (int)need) return Fail("等级不够哦，快去学习吧");
            if (!u.UnlockedCities.Contains(city))
            {
                u.UnlockedCities.Add(city);
                u.Cities[city] = new Dictionary<string, Land>();
                Note("city " + city + " unlocked by " + u.Uid);
                JsonArray gifts = f["unlock_dress"].Length > 0 ? JsonNode.Parse(f["unlock_dress"]) as JsonArray : null;
                foreach (JsonNode d in gifts ?? new JsonArray())
                {
                    GiveDress(u, DressKey(Int(d["dress_type"]), Str(d["id"])), 1);
                }
            }
            return Ok(new JsonObject { ["unlocked_cityid"] = city });
        }

        private static JsonObject LandJson(Land l)
        {
            JsonObject deco = new JsonObject();
            foreach (KeyValuePair<string, string> kv in l.Decorate)
            {
                deco[kv.Key] = kv.Value;
            }
            return new JsonObject { ["landid"] = l.LandId, ["houseid"] = l.HouseId, ["roofid"] = l.RoofId, ["decorate_data"] = deco };
        }

        private Reply GetCityInfo(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            string city = f["cityid"];
            if (!u.UnlockedCities.Contains(city)) return Fail("城市还没有解锁");
            return Ok(new JsonObject { ["cityid"] = city, ["land_data"] = new JsonArray(u.Cities[city].Values.Select(l => (JsonNode)LandJson(l)).ToArray()) });
        }

        private Reply GetDresses(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            JsonArray news = new JsonArray();
            foreach (string key in u.NewDresses)
            {
                JsonObject d = DressJson(u, key);
                d.Remove("count");
                news.Add(d);
            }
            return Ok(new JsonObject
            {
                ["coin"] = u.Coins,
                ["dress_data"] = new JsonArray(u.Dresses.Keys.Select(k => (JsonNode)DressJson(u, k)).ToArray()),
                ["new_dressid"] = news,
            });
        }

        private Reply BuyDress(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            int.TryParse(f["dress_type"], out int type);
            int.TryParse(f["count"], out int count);
            JsonNode d = _cat["dresses"].AsArray().FirstOrDefault(x => DressTypeId((string)x["type"]) == type && (string)x["id"] == f["id"]);
            if (d == null || count < 1) return Fail("装扮不存在");
            int price = (int)d["coin"];
            if (price < 0) return Fail("要购买的物品是非卖品");
            if (u.Coins < price * count) return Fail("金币不足");
            AddCoins(u, -price * count);
            string key = DressKey(type, f["id"]);
            u.Dresses.TryGetValue(key, out int have);
            u.Dresses[key] = have + count;
            Note("dress " + key + " bought x" + count + " by " + u.Uid + " = " + u.Dresses[key]);
            if (price > 0)
            {
                TaskEvent(u, "cost");
            }
            JsonObject data = DressJson(u, key);
            data["coin"] = u.Coins;
            return Ok(data);
        }

        private Reply ClearNewDress(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            int.TryParse(f["dress_type"], out int type);
            u.NewDresses.Remove(DressKey(type, f["id"]));
            return Ok(new JsonObject { ["dress_type"] = type, ["id"] = f["id"] });
        }

        /// <summary>Dresses a land uses, as "type:id" -> count.</summary>
        private Dictionary<string, int> Usage(Land l)
        {
            Dictionary<string, int> use = new Dictionary<string, int>();
            void Add(string typeName, string id)
            {
                if (!string.IsNullOrEmpty(id))
                {
                    string key = DressKey(DressTypeId(typeName), id);
                    use.TryGetValue(key, out int n);
                    use[key] = n + 1;
                }
            }
            if (l != null)
            {
                Add("House", l.HouseId);
                Add("Roof", l.RoofId);
                foreach (string id in l.Decorate.Values)
                {
                    Add("Decorate", id);
                }
            }
            return use;
        }

        private Reply UploadLand(Fields f)
        {
            User u = Auth(f, out Reply err);
            if (u == null) return err;
            string city = f["cityid"];
            if (!u.UnlockedCities.Contains(city)) return Fail("城市还没有解锁");
            Land land = new Land();
            try
            {
                JsonNode n = JsonNode.Parse(f["land_data"]);
                land.LandId = Str(n["landid"]);
                land.HouseId = Str(n["houseid"]);
                land.RoofId = Str(n["roofid"]);
                if (n["decorate_data"] is JsonObject deco)
                {
                    foreach (KeyValuePair<string, JsonNode> kv in deco)
                    {
                        land.Decorate[kv.Key] = Str(kv.Value);
                    }
                }
            }
            catch (Exception)
            {
                return Fail("数据格式错误");
            }
            if (land.LandId.Length == 0) return Fail("缺少土地");
            u.Cities[city].TryGetValue(land.LandId, out Land old);
            // Placed dresses leave the stock, removed ones go back to it.
            Dictionary<string, int> change = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> kv in Usage(old))
            {
                change[kv.Key] = kv.Value;
            }
            foreach (KeyValuePair<string, int> kv in Usage(land))
            {
                change.TryGetValue(kv.Key, out int n);
                change[kv.Key] = n - kv.Value;
            }
            foreach (KeyValuePair<string, int> kv in change)
            {
                u.Dresses.TryGetValue(kv.Key, out int have);
                if (have + kv.Value < 0) return Fail("装扮数量不足");
            }
            JsonArray changed = new JsonArray();
            foreach (KeyValuePair<string, int> kv in change.Where(x => x.Value != 0))
            {
                u.Dresses.TryGetValue(kv.Key, out int have);
                u.Dresses[kv.Key] = have + kv.Value;
                changed.Add(DressJson(u, kv.Key));
            }
            u.Cities[city][land.LandId] = land;
            u.LastDressCity = city;
            Note("land " + city + "/" + land.LandId + " of " + u.Uid + ": house=" + land.HouseId + " roof=" + land.RoofId + " decorate=" + string.Join(",", land.Decorate.Values));
            TaskEvent(u, "dress");
            return Ok(new JsonObject { ["cityid"] = city, ["landid"] = land.LandId, ["dress_data"] = changed });
        }

        // ---- small helpers ----

        private Reply VersionUpdate()
        {
            JsonObject v = Cat("version").AsObject();
            v["version"] = State.ApkVersion ?? (string.IsNullOrEmpty(_appVersion) ? (string)v["version"] : _appVersion);
            v["force"] = State.ApkForce ? 1 : 0;
            return Ok(v);
        }

        private static string Today()
        {
            return DateTime.Now.ToString("yyyy-MM-dd");
        }

        private static string Hex(byte[] b)
        {
            return Convert.ToHexString(b).ToLowerInvariant();
        }

        private static JsonArray Strings(IEnumerable<string> items)
        {
            return new JsonArray(items.Select(x => (JsonNode)x).ToArray());
        }

        /// <summary>A JSON value as text whatever its kind ("" for null).</summary>
        private static string Str(JsonNode n)
        {
            if (n == null) return "";
            return n.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)n : n.ToJsonString();
        }

        private static int Int(JsonNode n)
        {
            int.TryParse(Str(n), out int v);
            return v;
        }
    }
}
