// Stand-in for the game's servers (the hosted pub/sub service, under /pubsub/), written for this project:
// publish, long-poll subscribe and history. Time tokens are Unix time in 100-ns units (17 digits),
// strictly increasing across the server. Each channel keeps its last 100 messages as published text.
using System.Text.Json.Nodes;

namespace StubServer;

class PubSub
{
    const int Keep = 100;
    static readonly TimeSpan LongPoll = TimeSpan.FromSeconds(10);

    record Message(string Channel, long Token, string Text);

    readonly object gate = new object();
    readonly Dictionary<string, List<Message>> channels = new Dictionary<string, List<Message>>();
    long last;
    TaskCompletionSource published = NewSignal();

    public async Task<(int, string)> Handle(string method, string[] s, string body)
    {
        if (method == "POST" && s.Length == 2 && s[0] == "publish")
            return (200, new JsonObject { ["timetoken"] = Publish(s[1], body).ToString() }.ToJsonString(Geo.JsonOptions));
        if (method == "GET" && s.Length == 3 && s[0] == "subscribe" && long.TryParse(s[2], out long token))
            return (200, await Subscribe(s[1].Split(',').Distinct().ToArray(), token));
        if (method == "GET" && s.Length == 3 && s[0] == "history" && int.TryParse(s[2], out int count))
            return (200, History(s[1], count));
        return (404, GameApi.Error("Not found"));
    }

    static TaskCompletionSource NewSignal() => new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

    static long Now() => (DateTime.UtcNow - DateTime.UnixEpoch).Ticks;

    long Publish(string channel, string text)
    {
        TaskCompletionSource wake;
        long token;
        lock (gate)
        {
            token = last = Math.Max(Now(), last + 1);
            if (!channels.TryGetValue(channel, out var list)) channels[channel] = list = new List<Message>();
            list.Add(new Message(channel, token, text));
            if (list.Count > Keep) list.RemoveAt(0);
            wake = published;
            published = NewSignal();
        }
        wake.TrySetResult();
        return token;
    }

    async Task<string> Subscribe(string[] names, long token)
    {
        DateTime deadline = DateTime.UtcNow + LongPoll;
        while (true)
        {
            Task wake;
            TimeSpan left;
            lock (gate)
            {
                if (token == 0)
                {
                    last = Math.Max(last, Now()); // later publishes get a greater token
                    return Answer(last, new List<Message>());
                }
                var found = names.Where(channels.ContainsKey).SelectMany(n => channels[n])
                                 .Where(m => m.Token > token).OrderBy(m => m.Token).ToList();
                left = deadline - DateTime.UtcNow;
                if (found.Count > 0 || left <= TimeSpan.Zero)
                    return Answer(found.Count > 0 ? found[found.Count - 1].Token : token, found);
                wake = published.Task;
            }
            await Task.WhenAny(wake, Task.Delay(left));
        }
    }

    string History(string channel, int count)
    {
        lock (gate)
        {
            var list = channels.TryGetValue(channel, out var l) ? l : new List<Message>();
            return new JsonObject { ["messages"] = Entries(list.Skip(Math.Max(0, list.Count - count))) }.ToJsonString(Geo.JsonOptions);
        }
    }

    static string Answer(long token, List<Message> messages) =>
        new JsonObject { ["timetoken"] = token.ToString(), ["messages"] = Entries(messages) }.ToJsonString(Geo.JsonOptions);

    static JsonArray Entries(IEnumerable<Message> messages) =>
        new JsonArray(messages.Select(m => (JsonNode)new JsonObject
        {
            ["channel"] = m.Channel, ["timetoken"] = m.Token.ToString(), ["message"] = m.Text
        }).ToArray());
}
