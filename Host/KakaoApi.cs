// Stand-in for Kakao's REST API (https://game-kapi.kakao.com), answered on this machine from a small local list of
// friends (BestHTTP's LocalAnswer hook; nothing goes out). The signed-in user is the local account the device's Kakao
// plugin signs in (Host/Device.cs).
//   GET  /v1/user/me                    -> { id, uuid, service_user_id, remaining_invite_count, remaining_group_msg_count,
//                                            properties: { msg_blocked } }
//   GET  /v1/friends?friend_filter=registered|invitable&offset&limit
//                                       -> { total_count, elements: [ { id, uuid, service_user_id, app_registered,
//                                            profile_nickname, profile_thumbnail_image, talk_os, allowed_msg } ] }
//   POST /v1/api/talk/message/send      (receiver_id, receiver_id_type, template_id) -> { result_code: 0 } to a friend of
//                                       the list who takes messages; else 400 { code: -530 } (messages blocked) or
//                                       400 { code: -501 } (no such Kakao Talk user)
// Any other path answers 404.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using BestHTTP;

public static class KakaoApi
{
	const string Host = "game-kapi.kakao.com";
	public const string Token = "local-kakao-token";
	public const string Header = "sdk/1.0 os/android lang/ko device/host";

	sealed class Friend
	{
		public long Id;
		public string Nickname;
		public bool Registered;
		public bool AllowedMsg;
		public string Uuid { get { return "uuid-" + Id; } }
	}

	// The signed-in user, then the friends: three who play the game, three to invite (one of whom takes no messages).
	const long MeId = 1000;
	static readonly Friend[] s_Friends =
	{
		new Friend { Id = 1001, Nickname = "Mina", Registered = true, AllowedMsg = true },
		new Friend { Id = 1002, Nickname = "Joon", Registered = true, AllowedMsg = true },
		new Friend { Id = 1003, Nickname = "Hana", Registered = true, AllowedMsg = false },
		new Friend { Id = 2001, Nickname = "Seo", Registered = false, AllowedMsg = true },
		new Friend { Id = 2002, Nickname = "Yuna", Registered = false, AllowedMsg = true },
		new Friend { Id = 2003, Nickname = "Tae", Registered = false, AllowedMsg = false },
	};

	public static void Install()
	{
		HTTPRequest.LocalAnswer = Answer;
	}

	/// <summary>The signed-in user's profile, as the plugin's RequestMe hands it to the game.</summary>
	public static string Me
	{
		get { return "{\"id\":" + MeId + ",\"uuid\":\"uuid-" + MeId + "\",\"service_user_id\":1,\"remaining_invite_count\":30,\"remaining_group_msg_count\":30,\"properties\":{\"msg_blocked\":\"false\"}}"; }
	}

	static Tuple<int, string> Answer(HTTPMethods method, Uri uri, byte[] form)
	{
		if (uri.Host != Host) return null;
		Dictionary<string, string> args = Fields(method == HTTPMethods.Post && form != null ? Encoding.UTF8.GetString(form) : uri.Query.TrimStart('?'));
		switch (method + " " + uri.AbsolutePath)
		{
			case "Get /v1/user/me":
				return Tuple.Create(200, Me);
			case "Get /v1/friends":
				return Tuple.Create(200, Friends(args));
			case "Post /v1/api/talk/message/send":
				return Message(args);
		}
		return Tuple.Create(404, "{\"code\":-404,\"msg\":\"not found\"}");
	}

	static string Friends(Dictionary<string, string> args)
	{
		string filter;
		args.TryGetValue("friend_filter", out filter);
		List<Friend> listed = s_Friends.Where(f => filter == "invitable" ? !f.Registered : filter != "registered" || f.Registered).ToList();
		int offset = Number(args, "offset", 0), limit = Number(args, "limit", listed.Count);
		IEnumerable<string> elements = listed.Skip(offset).Take(limit).Select(f => string.Format(
			"{{\"id\":{0},\"uuid\":\"{1}\",\"service_user_id\":{2},\"app_registered\":{3},\"profile_nickname\":\"{4}\",\"profile_thumbnail_image\":\"\",\"talk_os\":\"android\",\"allowed_msg\":{5}}}",
			f.Id, f.Uuid, f.Registered ? f.Id : 0, f.Registered ? "true" : "false", f.Nickname, f.AllowedMsg ? "true" : "false"));
		return "{\"total_count\":" + listed.Count + ",\"elements\":[" + string.Join(",", elements) + "]}";
	}

	static Tuple<int, string> Message(Dictionary<string, string> args)
	{
		string receiver;
		args.TryGetValue("receiver_id", out receiver);
		Friend to = s_Friends.FirstOrDefault(f => f.Uuid == receiver);
		if (to == null) return Tuple.Create(400, "{\"code\":-501,\"msg\":\"not a Kakao Talk user\"}");
		if (!to.AllowedMsg) return Tuple.Create(400, "{\"code\":-530,\"msg\":\"messages blocked\"}");
		return Tuple.Create(200, "{\"result_code\":0}");
	}

	static Dictionary<string, string> Fields(string encoded)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		foreach (string pair in encoded.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0) fields[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		return fields;
	}

	static int Number(Dictionary<string, string> args, string name, int otherwise)
	{
		string v;
		int n;
		return args.TryGetValue(name, out v) && int.TryParse(v, out n) ? n : otherwise;
	}
}
