// Stands in for the game's server (the host ConnManager talks to): a small HTTP server on 127.0.0.1 that answers each
// request ConnManager sends with the envelope it parses ({path, code, message, time, data}) and keeps what it is sent
// in memory (users, saved records, arena parties and fights, hero challenges, friends, uploaded images).
// Start: dotnet run --project stubs/GameServer -- 5080   (the game: GAME_SERVER_URL=http://127.0.0.1:5080)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

public static class Program
{
	// the codes of ConnManager.RESP_CODE_*
	const int SUCCESS = 0, INTERNAL_ERROR = 1, PARAMETER_WRONG = 2, NO_DATA = 3, REQUEST_DENY = 5, JSON_DATA_WRONG = 6,
		DUPLICATED = 9, VERIFY_ACCESS_TOKEN_FAILED = 70, LOGIN_DENY = 99, USER_NOT_EXISTED = 300, INVALID_UID = 301,
		INVALID_DEVICE_ID = 302, EMAIL_HAS_TAKEN = 303, DIFFERENT_PLATFORM = 305, ARENA_DATA_HAS_EXISTED = 5001;
	const int MAX_FRIENDS = 30;                 // the game's alerts name 30
	const int CHALLENGE_SECONDS = 259200;       // a hero challenge lasts 3 days (GameData drops joined ones after that)
	const int RULE_RANKING = 1;                 // ArenaChallenge.Rule.Ranking
	const int STOCK_TOTAL = 15;                 // Stock.TOTAL

	class Fail : Exception { public int code; public Fail(int c, string m) : base(m) { code = c; } }
	static void check(bool ok, int code, string msg) { if (!ok) throw new Fail(code, msg); }

	// one request: its fields (query, JSON body or form) in one object, the path's last segment, an uploaded file
	class Req
	{
		public JsonObject f = new JsonObject();
		public string arg, baseUrl, fileName;
		public byte[] file, raw;                // raw: a response that is not the envelope (an image)
		public string str(string k)
		{
			JsonNode n = f[k];
			return n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();
		}
		public int num(string k) { int.TryParse(str(k), out int i); return i; }
		public JsonNode node(string k) { return f[k]?.DeepClone(); }
	}

	class User
	{
		public string uid, token, email, deviceId, platform;
		public JsonNode monster;                // the player's monster (update_monster_data), shown to friends
		public int newDownloads;                // downloads of his images not yet retrieved
		public List<string> friends = new List<string>(), invited = new List<string>();
	}
	class Record { public int pkey; public string uid, data; public DateTime created; }
	class Party { public int pkey, rule, category, win, lose, score = 1000; public string uid; public JsonNode party; }
	class Fight { public int pkey, victory, battleTime; public string uid, opponentUid, opponentNickname; public DateTime created; }
	class Reward { public int pkey, type, amount, ranking, status; public string uid; public DateTime created; }
	class Hero { public int pkey, heroType, level, maxHp, hp; public string uid; public JsonNode monster; public DateTime created; public List<(string uid, int damage, int count)> records = new List<(string, int, int)>(); }
	class Image { public int pkey, type, style, download; public string uid, filename; public byte[] bytes; public List<string> buyers = new List<string>(); }

	static readonly Dictionary<string, User> users = new Dictionary<string, User>();
	static readonly List<Record> records = new List<Record>();
	static readonly List<Party> parties = new List<Party>();
	static readonly List<Fight> fights = new List<Fight>();
	static readonly List<Reward> rewards = new List<Reward>();
	static readonly List<Hero> heroes = new List<Hero>();
	static readonly List<Image> images = new List<Image>();
	static readonly List<JsonObject> transactions = new List<JsonObject>();
	static readonly List<JsonObject> forgetLoginRequests = new List<JsonObject>();
	static readonly Dictionary<int, List<double>> stockPrices = new Dictionary<int, List<double>>();
	static int lastPkey;
	// the redeem codes the operator issues (GAME_REDEEM_CODES, read at start): code -> MainScene.RedeemCodeType and amount
	static readonly Dictionary<string, (int type, int amount)> redeemCodes = new Dictionary<string, (int, int)>();
	static readonly HashSet<string> usedRedeemCodes = new HashSet<string>();

	static string utc(DateTime t) { return t.ToString("yyyy-MM-dd HH:mm:ss"); }
	static string sha256(string s) { return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant(); }

	static User user(string uid)
	{
		check(!string.IsNullOrEmpty(uid) && users.ContainsKey(uid), USER_NOT_EXISTED, "user not existed");
		return users[uid];
	}

	// the game sends access_token = sha256("uid:token"), token being what it registered with
	static User auth(Req r)
	{
		User u = user(r.str("uid"));
		check(r.str("access_token") == sha256(u.uid + ":" + u.token), VERIFY_ACCESS_TOKEN_FAILED, "access token verification failed");
		return u;
	}

	static JsonObject friendJson(User u) { return new JsonObject { ["uid"] = u.uid, ["monster_data"] = u.monster?.DeepClone() }; }
	static JsonArray array(IEnumerable<JsonNode> list) { return new JsonArray(list.ToArray()); }
	static T find<T>(IEnumerable<T> list, Func<T, bool> match) where T : class
	{
		T found = list.FirstOrDefault(match);
		check(found != null, NO_DATA, "no data");
		return found;
	}

	#region arena
	static JsonObject partyJson(Party p) { return new JsonObject { ["pkey"] = p.pkey, ["uid"] = p.uid, ["rule"] = p.rule, ["category"] = p.category, ["party_data"] = p.party.DeepClone() }; }
	static List<Party> ranked(int rule, int category) { return parties.Where(p => p.rule == rule && p.category == category).OrderByDescending(p => p.score).ThenBy(p => p.pkey).ToList(); }

	// the fight's result: ranked parties win or lose 10 points, the other side the opposite; a ranked victory earns a gem
	static void recordFight(Party mine, Party opponent, bool bVictory)
	{
		if (mine.rule != RULE_RANKING) return;
		int d = bVictory ? 10 : -10;
		if (bVictory) mine.win++; else mine.lose++;
		mine.score = Math.Max(0, mine.score + d);
		if (opponent != null) {
			if (bVictory) opponent.lose++; else opponent.win++;
			opponent.score = Math.Max(0, opponent.score - d);
		}
		if (bVictory) {
			int ranking = ranked(mine.rule, mine.category).IndexOf(mine) + 1;
			rewards.Add(new Reward { pkey = ++lastPkey, uid = mine.uid, type = 1, amount = 1, ranking = ranking, created = DateTime.UtcNow });
		}
	}
	#endregion

	#region hero challenges
	static int remainTime(Hero h) { return Math.Max(0, CHALLENGE_SECONDS - (int)(DateTime.UtcNow - h.created).TotalSeconds); }
	static bool isEnd(Hero h) { return h.hp <= 0 || remainTime(h) <= 0; }

	static JsonObject heroJson(Hero h, User viewer)
	{
		JsonObject o = new JsonObject { ["pkey"] = h.pkey, ["uid"] = h.uid, ["hero_type"] = h.heroType, ["level"] = h.level, ["max_hp"] = h.maxHp,
			["hp"] = h.hp, ["remain_time"] = remainTime(h), ["fighter_number"] = h.records.Count, ["monster_data"] = h.monster?.DeepClone() };
		if (viewer != null) {
			o["records"] = array(h.records.OrderByDescending(x => x.damage).Select(x => (JsonNode)new JsonObject { ["uid"] = x.uid, ["damage"] = x.damage, ["count"] = x.count }));
			// who can come along: the viewer's friends first, then other players (after the fight the game offers to befriend them)
			IEnumerable<User> others = users.Values.Where(u => u != viewer && !viewer.friends.Contains(u.uid));
			o["companions"] = array(viewer.friends.Select(uid => users[uid]).Concat(others).Where(u => u.monster != null).Take(10).Select(u => (JsonNode)friendJson(u)));
		}
		return o;
	}
	#endregion

	#region stocks
	// a seeded random walk, one step a day for each stock, drawn back a little toward the stock's base price each day
	static double stockPrice(int index, int day)
	{
		double basePrice = 50 + 10 * index;
		if (!stockPrices.TryGetValue(index, out List<double> list)) {
			stockPrices[index] = list = new List<double> { basePrice };
		}
		while (list.Count <= day) {
			double x = 0.97 * Math.Log(list[list.Count - 1] / basePrice) + (seeded(index * 100003L + list.Count) - 0.5) * 0.16;
			list.Add(Math.Round(basePrice * Math.Exp(x), 2));
		}
		return list[Math.Max(0, day)];
	}
	// a number in [0, 1) from the seed (splitmix64)
	static double seeded(long seed)
	{
		ulong z = (ulong)seed + 0x9E3779B97F4A7C15UL;
		z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
		z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
		return ((z ^ (z >> 31)) >> 11) / (double)(1UL << 53);
	}
	static int today() { return (int)(DateTime.Now.Date - new DateTime(2024, 1, 1)).TotalDays; }
	#endregion

	static JsonObject imageJson(Image i, string baseUrl)
	{
		return new JsonObject { ["pkey"] = i.pkey, ["uid"] = i.uid, ["filename"] = i.filename, ["monster_type"] = i.type, ["monster_style"] = i.style,
			["download"] = i.download, ["file_url"] = baseUrl + "/cust_image/" + i.pkey + ".png" };
	}

	// "METHOD path" -> handler; a key ending in '/' also takes the path's last segment (Req.arg)
	static readonly Dictionary<string, Func<Req, JsonNode>> routes = new Dictionary<string, Func<Req, JsonNode>>
	{
		["GET /service_info/"] = r => new JsonObject(),
		["GET /news/"] = r => throw new Fail(NO_DATA, "no news"),
		["POST /api/redeem_code"] = r => {
			string code = (r.str("code") ?? "").ToLowerInvariant();   // the game sends it in lower case
			check(redeemCodes.TryGetValue(code, out var c), NO_DATA, "unknown redeem code");
			check(usedRedeemCodes.Add(code), DUPLICATED, "redeem code used");
			return new JsonObject { ["status"] = 0, ["code"] = code, ["type"] = c.type, ["amount"] = c.amount };   // status: Available
		},

		// users
		["GET /player/exist/"] = r => { user(r.arg); return null; },
		["POST /player/register"] = r => {
			string uid = r.str("uid"), email = r.str("email") ?? "";
			check(uid != null && Regex.IsMatch(uid, "^[A-Za-z0-9]{4,20}$") && !users.ContainsKey(uid), INVALID_UID, "invalid or taken uid");
			check(!string.IsNullOrEmpty(r.str("token")), PARAMETER_WRONG, "no token");
			check(email == "" || !users.Values.Any(u => u.email == email), EMAIL_HAS_TAKEN, "email has been taken");
			users[uid] = new User { uid = uid, token = r.str("token"), email = email, deviceId = r.str("device_id"), platform = r.str("platform") };
			return null;
		},
		["POST /player/login"] = r => {
			User u = user(r.str("uid"));
			check(r.str("access_token") == sha256(u.uid + ":" + u.token), LOGIN_DENY, "wrong password");
			check(!string.IsNullOrEmpty(r.str("device_id")), INVALID_DEVICE_ID, "no device id");
			check(u.platform == null || u.platform == r.str("platform"), DIFFERENT_PLATFORM, "registered on another platform");
			u.deviceId = r.str("device_id");
			return new JsonObject { ["email"] = u.email };
		},
		["POST /player/logout"] = r => { auth(r); return null; },
		["POST /player/forget_login"] = r => {
			string email = r.str("email");
			forgetLoginRequests.Add(new JsonObject { ["email"] = email, ["lang"] = r.str("lang"), ["time"] = utc(DateTime.UtcNow) });
			check(!string.IsNullOrEmpty(email) && users.Values.Any(u => u.email == email), USER_NOT_EXISTED, "no user with this email");
			return null;    // the stand-in sends no mail
		},
		["POST /player/update_monster_data"] = r => {
			User u = auth(r);
			check(r.f["monster_data"] is JsonObject, PARAMETER_WRONG, "no monster data");
			u.monster = r.node("monster_data");
			return null;
		},

		// saved records
		["POST /player/save"] = r => {
			User u = auth(r);
			check(!string.IsNullOrEmpty(r.str("data")), PARAMETER_WRONG, "no data to save");
			records.Add(new Record { pkey = ++lastPkey, uid = u.uid, data = r.str("data"), created = DateTime.UtcNow });
			return null;
		},
		["POST /player/records"] = r => {
			User u = auth(r);
			return array(records.Where(x => x.uid == u.uid).Reverse().Select(x => (JsonNode)new JsonObject { ["pkey"] = x.pkey, ["uid"] = x.uid, ["created_time"] = utc(x.created) }));
		},
		["POST /player/load"] = r => {
			User u = auth(r);
			Record rec = find(records, x => x.uid == u.uid && x.pkey == r.num("pkey"));
			try { return JsonNode.Parse(rec.data); } catch (Exception) { return rec.data; }
		},

		// friends: A invites B (B's pending), B accepts (both friends) or removes
		["POST /player/add_friend"] = r => {
			User u = auth(r), t = user(r.str("friend_uid"));
			check(t != u, PARAMETER_WRONG, "cannot add oneself");
			check(!u.friends.Contains(t.uid) && !u.invited.Contains(t.uid), DUPLICATED, "already a friend or invited");
			check(u.friends.Count < MAX_FRIENDS, REQUEST_DENY, "friends reach the maximum");
			if (t.invited.Remove(u.uid)) {
				check(t.friends.Count < MAX_FRIENDS, REQUEST_DENY, "friends reach the maximum");
				u.friends.Add(t.uid); t.friends.Add(u.uid);
			} else {
				u.invited.Add(t.uid);
			}
			return friendJson(t);
		},
		["POST /player/accept_friend"] = r => {
			User u = auth(r), t = user(r.str("friend_uid"));
			check(t.invited.Contains(u.uid), NO_DATA, "no such friend request");
			check(u.friends.Count < MAX_FRIENDS && t.friends.Count < MAX_FRIENDS, REQUEST_DENY, "friends reach the maximum");
			t.invited.Remove(u.uid); u.invited.Remove(t.uid);
			u.friends.Add(t.uid); t.friends.Add(u.uid);
			return friendJson(t);
		},
		["POST /player/remove_friend"] = r => {
			User u = auth(r), t = user(r.str("friend_uid"));
			bool removed = u.friends.Remove(t.uid) | t.friends.Remove(u.uid) | t.invited.Remove(u.uid) | u.invited.Remove(t.uid);
			check(removed, NO_DATA, "not a friend");
			return null;
		},
		["GET /player/friends"] = r => {
			User u = user(r.str("uid"));
			return new JsonObject {
				["friends"] = array(u.friends.Select(uid => (JsonNode)friendJson(users[uid]))),
				["pending_uids"] = array(users.Values.Where(x => x.invited.Contains(u.uid)).Select(x => (JsonNode)x.uid)),
				["invitations"] = array(u.invited.Select(uid => (JsonNode)uid)),
			};
		},
		["GET /player/pending_friends"] = r => {
			User u = user(r.str("uid"));
			return array(users.Values.Where(x => x.invited.Contains(u.uid)).Select(x => (JsonNode)friendJson(x)));
		},

		// arena: one registered party a player
		["POST /arena/register"] = r => {
			User u = auth(r);
			check(!parties.Any(p => p.uid == u.uid), ARENA_DATA_HAS_EXISTED, "a party is registered already");
			check(r.f["party_data"] is JsonArray, PARAMETER_WRONG, "no party data");
			parties.Add(new Party { pkey = ++lastPkey, uid = u.uid, rule = r.num("rule"), category = r.num("category"), party = r.node("party_data") });
			return null;
		},
		["POST /arena/load_challenge"] = r => { User u = auth(r); return partyJson(find(parties, p => p.uid == u.uid)); },
		["GET /arena/view_challenge"] = r => partyJson(find(parties, p => p.pkey == r.num("pkey"))),
		["POST /arena/get_opponents"] = r => {
			User u = auth(r);
			string target = r.str("target");
			int score = parties.FirstOrDefault(p => p.uid == u.uid)?.score ?? 1000;
			return array(parties.Where(p => p.uid != u.uid && p.rule == r.num("rule") && p.category == r.num("category") && (target == null || p.uid == target))
				.OrderBy(p => Math.Abs(p.score - score)).Take(10).Select(p => (JsonNode)partyJson(p)));
		},
		["POST /arena/abandon_challenge"] = r => { User u = auth(r); parties.Remove(find(parties, p => p.uid == u.uid && p.pkey == r.num("pkey"))); return null; },
		["POST /arena/begin_fight"] = r => { User u = auth(r); find(parties, p => p.uid == u.uid && p.pkey == r.num("pkey")); return null; },
		["POST /arena/create_record"] = r => {
			User u = auth(r);
			Party mine = find(parties, p => p.uid == u.uid && p.pkey == r.num("pkey"));
			Party opponent = parties.FirstOrDefault(p => p.uid == r.str("opponent_uid") && p.rule == mine.rule && p.category == mine.category);
			fights.Add(new Fight { pkey = ++lastPkey, uid = u.uid, opponentUid = r.str("opponent_uid"), opponentNickname = r.str("opponent_nickname"),
				victory = r.num("victory"), battleTime = r.num("battle_time"), created = DateTime.UtcNow });
			recordFight(mine, opponent, r.num("victory") > 0);
			return null;
		},
		["GET /arena/get_ranking_list"] = r => {
			List<Party> list = ranked(r.num("rule"), r.num("category"));
			int page = r.num("page");
			if (r.num("search") == 1) {
				int idx = list.FindIndex(p => p.uid == r.str("uid"));
				check(idx >= 0, NO_DATA, "the player is not ranked");
				page = idx / 10;
			}
			List<JsonNode> rows = list.Select((p, i) => (JsonNode)new JsonObject { ["pkey"] = p.pkey, ["uid"] = p.uid, ["ranking"] = i + 1,
				["score"] = p.score, ["win"] = p.win, ["lose"] = p.lose }).Skip(page * 10).Take(10).ToList();
			check(rows.Count > 0, NO_DATA, "no data");
			return array(rows);
		},
		// type 0: all the player's fights, 1: the ones he began, 2: the ones against him
		["GET /arena/get_record_list"] = r => {
			string uid = r.str("uid");
			int type = r.num("type");
			return array(fights.Where(x => (type != 2 && x.uid == uid) || (type != 1 && x.opponentUid == uid)).Reverse().Skip(r.num("page") * 10).Take(10)
				.Select(x => (JsonNode)new JsonObject { ["pkey"] = x.pkey, ["uid"] = x.uid, ["opponent_uid"] = x.opponentUid, ["opponent_nickname"] = x.opponentNickname ?? "",
					["victory"] = x.victory, ["battle_time"] = x.battleTime, ["created_time"] = utc(x.created) }));
		},
		["GET /arena/get_reward_list"] = r => array(rewards.Where(x => x.uid == r.str("uid")).Reverse().Select(x => (JsonNode)new JsonObject { ["pkey"] = x.pkey,
			["type"] = x.type, ["amount"] = x.amount, ["ranking"] = x.ranking, ["status"] = x.status, ["created_time"] = utc(x.created) })),
		["POST /arena/claim_reward"] = r => {
			User u = auth(r);
			Reward w = find(rewards, x => x.uid == u.uid && x.pkey == r.num("pkey"));
			check(w.status == 0, REQUEST_DENY, "claimed already");
			w.status = 1;
			return null;
		},

		// purchases the game reports
		["POST /transaction/"] = r => {
			User u = auth(r);
			check(!transactions.Any(t => (string)t["guid"] == r.str("guid")), DUPLICATED, "transaction recorded already");
			JsonObject t = new JsonObject { ["uid"] = u.uid, ["created_time"] = utc(DateTime.UtcNow) };
			foreach (string k in new[] { "platform", "guid", "product_id", "product_name", "currency", "price", "price_string", "amount" }) {
				t[k] = r.node(k);
			}
			transactions.Add(t);
			return null;
		},
		["GET /transaction/retrieve_pwtrans"] = r => array(transactions.Where(t => (string)t["uid"] == r.str("uid")).Select(t => t.DeepClone())),
		// a purchase check: the stand-in never confirms a full version
		["GET /transaction/is_pwtrans_full_version"] = r => {
			check(false, NO_DATA, "no full version purchase");
			return null;
		},

		// the server holds no translations: the game keeps its own locales
		["GET /game_text/listall"] = r => new JsonArray(),
		["GET /game_text/get/"] = r => throw new Fail(NO_DATA, "no language data"),

		["GET /api/load_stocks"] = r => array(Enumerable.Range(0, STOCK_TOTAL).Select(i => (JsonNode)new JsonObject { ["index"] = i,
			["price"] = stockPrice(i, today()), ["last_price"] = stockPrice(i, today() - 1) })),
		// the last 30 days, the newest first
		["GET /api/load_stock_history"] = r => {
			int index = r.num("index");
			check(index >= 0 && index < STOCK_TOTAL, PARAMETER_WRONG, "no such stock");
			return array(Enumerable.Range(0, 30).Select(i => (JsonNode)stockPrice(index, today() - i)));
		},

		// custom monster images
		["POST /api/upload_cust_image_monster"] = r => {
			User u = user(r.str("uid"));
			check(r.file != null && r.file.Length > 0, PARAMETER_WRONG, "no file");
			Image img = images.FirstOrDefault(i => i.uid == u.uid && i.filename == r.fileName);
			if (img == null) {
				images.Add(img = new Image { pkey = ++lastPkey, uid = u.uid, filename = r.fileName });
			}
			img.bytes = r.file; img.type = r.num("monster_type"); img.style = r.num("monster_style");
			return null;
		},
		// category 0: the others' works, 1: the ones the player bought, 2: his own, 3: the author's; sorting 0: newest, 1: most downloaded
		["GET /api/load_all_cust_image_monsters"] = r => {
			string uid = r.str("uid"), author = r.str("author");
			int category = r.num("category");
			IEnumerable<Image> list = images.Where(i => category == 0 ? i.uid != uid : category == 1 ? i.buyers.Contains(uid) : category == 2 ? i.uid == uid : i.uid == author);
			list = r.num("sorting") == 1 ? list.OrderByDescending(i => i.download).ThenByDescending(i => i.pkey) : list.OrderByDescending(i => i.pkey);
			return array(list.Skip(r.num("page") * 9).Take(9).Select(i => (JsonNode)imageJson(i, r.baseUrl)));
		},
		["GET /cust_image/"] = r => {
			int.TryParse(Path.GetFileNameWithoutExtension(r.arg), out int pkey);
			r.raw = find(images, i => i.pkey == pkey).bytes;
			return null;
		},
		["POST /api/download_cust_image_monster"] = r => {
			string uid = r.str("uid");
			Image img = find(images, i => i.pkey == r.num("pkey") && i.uid == r.str("author") && i.filename == r.str("filename"));
			if (uid != img.uid && !string.IsNullOrEmpty(uid) && !img.buyers.Contains(uid)) {
				img.buyers.Add(uid);
				img.download++;
				users[img.uid].newDownloads++;
			}
			return null;
		},
		["GET /api/count_cust_image_monsters_new_download"] = r => user(r.str("uid")).newDownloads,
		["GET /api/retrieve_cust_image_monsters_new_download"] = r => {
			User u = user(r.str("uid"));
			int n = u.newDownloads;
			u.newDownloads = 0;
			return n;
		},

		// hero challenges: one open challenge a creator; players fight the hero together
		["POST /challenge/"] = r => {
			User u = auth(r);
			check(!heroes.Any(h => h.uid == u.uid && !isEnd(h)), REQUEST_DENY, "the player's challenge exists already");
			check(r.num("hp") > 0, PARAMETER_WRONG, "no hp");
			heroes.Add(new Hero { pkey = ++lastPkey, uid = u.uid, heroType = r.num("hero_type"), level = r.num("level"), maxHp = r.num("hp"), hp = r.num("hp"),
				monster = r.node("monster_data"), created = DateTime.UtcNow });
			return null;
		},
		// no pkey: the open challenges and the ones joined (joined_pkey_list, a JSON array); a pkey: that one in detail
		["GET /challenge/"] = r => {
			if (!string.IsNullOrEmpty(r.arg)) {
				int.TryParse(r.arg, out int pkey);
				Hero h = find(heroes, x => x.pkey == pkey);
				string uid = r.str("uid");
				return heroJson(h, uid != null && users.ContainsKey(uid) ? users[uid] : new User());
			}
			List<int> joined = new List<int>();
			try { joined = JsonNode.Parse(r.str("joined_pkey_list") ?? "[]").AsArray().Select(n => (int)n).ToList(); } catch (Exception) { }
			return array(heroes.Where(h => !isEnd(h) || joined.Contains(h.pkey)).Reverse().Select(h => (JsonNode)heroJson(h, null)));
		},
		["POST /challenge/create_record"] = r => {
			User u = auth(r);
			Hero h = find(heroes, x => x.pkey == r.num("challenge_pkey"));
			check(!isEnd(h), REQUEST_DENY, "the challenge has ended");
			int damage = Math.Clamp(r.num("caused_damage"), 0, h.hp);
			h.hp -= damage;
			int i = h.records.FindIndex(x => x.uid == u.uid);
			if (i < 0) h.records.Add((u.uid, damage, 1));
			else h.records[i] = (u.uid, h.records[i].damage + damage, h.records[i].count + 1);
			return null;
		},
	};

	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
		// GAME_REDEEM_CODES="CODE:GainGems:50,CODE2:GainMoney:1000"; a full-version code is never issued (the purchase check stays)
		foreach (string issued in (Environment.GetEnvironmentVariable("GAME_REDEEM_CODES") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
			string[] p = issued.Trim().Split(':');
			int type = p.Length != 3 ? 0 : p[1] == "GainGems" ? 2 : p[1] == "GainMoney" ? 4 : 0;
			if (type == 0 || !int.TryParse(p[2], out int amount)) { Console.Error.WriteLine("redeem code not issued: " + issued); continue; }
			redeemCodes[p[0].ToLowerInvariant()] = (type, amount);
		}
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("GameServer listening on http://127.0.0.1:" + port);
		while (true) {
			HttpListenerContext ctx = listener.GetContext();
			try { handle(ctx); } catch (Exception e) { Console.Error.WriteLine(e); }
			ctx.Response.Close();
		}
	}

	static void handle(HttpListenerContext ctx)
	{
		HttpListenerRequest q = ctx.Request;
		string path = Regex.Replace(Uri.UnescapeDataString(q.Url.AbsolutePath), "/{2,}", "/");   // a host given with a trailing '/'
		Req r = new Req { baseUrl = "http://" + q.Url.Authority };
		int code = SUCCESS;
		string message = null;
		JsonNode data = null;
		string key = q.HttpMethod + " " + path;
		if (!routes.ContainsKey(key)) {
			int i = path.LastIndexOf('/');
			key = q.HttpMethod + " " + path.Substring(0, i + 1);
			r.arg = path.Substring(i + 1);
		}
		if (!routes.TryGetValue(key, out Func<Req, JsonNode> handler)) {
			ctx.Response.StatusCode = 404;
			code = PARAMETER_WRONG;
			message = "unknown path";
		} else {
			try {
				readFields(q, r);
				data = handler(r);
			} catch (Fail e) {
				code = e.code; message = e.Message;
			} catch (System.Text.Json.JsonException e) {
				code = JSON_DATA_WRONG; message = e.Message;
			} catch (Exception e) {
				code = INTERNAL_ERROR; message = e.Message;
			}
		}
		if (r.raw != null && code == SUCCESS) {
			ctx.Response.ContentType = "image/png";
			ctx.Response.OutputStream.Write(r.raw);
			return;
		}
		JsonObject resp = new JsonObject { ["path"] = path, ["code"] = code, ["message"] = message ?? (code == SUCCESS ? "success" : "failed"),
			["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["data"] = data };
		byte[] bytes = Encoding.UTF8.GetBytes(resp.ToJsonString());
		ctx.Response.ContentType = "application/json; charset=utf-8";
		ctx.Response.OutputStream.Write(bytes);
	}

	// the query, then the body: JSON (also URL-escaped, as Unity's Post(url, string) sends it), a form, or multipart with a file
	static void readFields(HttpListenerRequest q, Req r)
	{
		foreach (string k in q.QueryString.AllKeys) {
			if (k != null) r.f[k] = q.QueryString[k];
		}
		if (!q.HasEntityBody) return;
		byte[] body;
		using (MemoryStream ms = new MemoryStream()) { q.InputStream.CopyTo(ms); body = ms.ToArray(); }
		string type = q.ContentType ?? "";
		if (type.StartsWith("multipart/form-data")) {
			readMultipart(body, Regex.Match(type, "boundary=\"?([^\";]+)").Groups[1].Value, r);
			return;
		}
		string text = Encoding.UTF8.GetString(body).Trim();
		if (text.StartsWith("%7B", StringComparison.OrdinalIgnoreCase)) text = Uri.UnescapeDataString(text);
		if (text.StartsWith("{")) {
			foreach (KeyValuePair<string, JsonNode> kv in JsonNode.Parse(text).AsObject()) r.f[kv.Key] = kv.Value?.DeepClone();
		} else {
			NameValueCollection form = System.Web.HttpUtility.ParseQueryString(text);
			foreach (string k in form.AllKeys) {
				if (k != null) r.f[k] = form[k];
			}
		}
	}

	static void readMultipart(byte[] b, string boundary, Req r)
	{
		byte[] sep = Encoding.ASCII.GetBytes("--" + boundary);
		int pos = b.AsSpan().IndexOf(sep);
		while (pos >= 0) {
			int start = pos + sep.Length;
			int next = b.AsSpan(start).IndexOf(sep);
			if (next < 0) break;
			next += start;
			int headEnd = b.AsSpan(start, next - start).IndexOf("\r\n\r\n"u8);
			if (headEnd >= 0) {
				string head = Encoding.UTF8.GetString(b, start, headEnd);
				int cStart = start + headEnd + 4, cLen = Math.Max(0, next - 2 - cStart);   // the part ends with \r\n before the boundary
				string name = Regex.Match(head, "\\bname=\"?([^\";\r\n]+)").Groups[1].Value;
				Match file = Regex.Match(head, "filename=\"?([^\";\r\n]+)");
				if (file.Success) {
					r.file = b.AsSpan(cStart, cLen).ToArray();
					r.fileName = file.Groups[1].Value;
				} else {
					r.f[name] = Encoding.UTF8.GetString(b, cStart, cLen);
				}
			}
			pos = next;
		}
	}
}
