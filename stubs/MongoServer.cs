// Stand-in for a MongoDB server: enough of the wire protocol for MongoDB.Driver's handshake, insert
// and find by top-level equality, in memory. Start: dotnet run stubs/MongoServer.cs [port]
#:package MongoDB.Bson@3.14.0
#:property Nullable=disable
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

var store = new Dictionary<string, List<BsonDocument>>();
var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 27017);
listener.Start();
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

async Task Serve(TcpClient client)
{
    using var stream = client.GetStream();
    var writer = new BinaryWriter(new BufferedStream(stream));
    var header = new byte[16];
    while (true)
    {
        await stream.ReadExactlyAsync(header);
        var body = new byte[BitConverter.ToInt32(header, 0) - 16];
        await stream.ReadExactlyAsync(body);
        bool query = BitConverter.ToInt32(header, 12) == 2004;
        BsonDocument command = null;
        var documents = new List<BsonDocument>();
        if (query)
            command = Read(body, Array.IndexOf(body, (byte)0, 4) + 9);
        // OP_MSG sections: kind 0 holds the command, kind 1 a named sequence of documents.
        for (int at = 4; !query && at < body.Length; at += 1 + BitConverter.ToInt32(body, at + 1))
        {
            if (body[at] == 0)
                command = Read(body, at + 1);
            else
                for (int doc = Array.IndexOf(body, (byte)0, at + 5) + 1; doc <= at + BitConverter.ToInt32(body, at + 1); doc += BitConverter.ToInt32(body, doc))
                    documents.Add(Read(body, doc));
        }
        var reply = Run(command, documents).ToBson();
        writer.Write(16 + (query ? 20 : 5) + reply.Length);
        writer.Write(0);
        writer.Write(BitConverter.ToInt32(header, 4));
        writer.Write(query ? 1 : 2013);
        writer.Write(new byte[query ? 16 : 5]);
        if (query)
            writer.Write(1);
        writer.Write(reply);
        writer.Flush();
    }
}

static BsonDocument Read(byte[] data, int at)
{
    return BsonSerializer.Deserialize<BsonDocument>(new MemoryStream(data, at, BitConverter.ToInt32(data, at)));
}

BsonDocument Run(BsonDocument command, List<BsonDocument> documents)
{
    var name = command.GetElement(0).Name;
    if (name.ToLower() == "ismaster")
        return new BsonDocument { { "ismaster", true }, { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "ok", 1 } };
    // Any other command, such as an unknown one, gets ok: 1 with no effect here, whereas a real
    // server runs it or answers with an error.
    if (name != "insert" && name != "find")
        return new BsonDocument("ok", 1);
    var ns = command["$db"] + "." + command[0];
    lock (store)
    {
        var collection = store.TryGetValue(ns, out var found) ? found : store[ns] = new List<BsonDocument>();
        if (name == "insert")
        {
            collection.AddRange(documents);
            return new BsonDocument { { "n", documents.Count }, { "ok", 1 } };
        }
        var filter = command["filter"].AsBsonDocument;
        // Only exact top-level equality is matched, and limit, sort and projection are ignored,
        // unlike a real server.
        var batch = collection.Where(d => filter.All(f => d.Contains(f.Name) && d[f.Name].Equals(f.Value)));
        return new BsonDocument { { "cursor", new BsonDocument { { "id", 0L }, { "ns", ns }, { "firstBatch", new BsonArray(batch) } } }, { "ok", 1 } };
    }
}
