// Stands in for the Photon game server for this project: a small TCP relay on loopback; not Photon's code.
// Run: dotnet run --project stubs [port]   (default port 5055). Messages: see Photon/Wire.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

namespace PhotonStandIn
{
    internal static class Server
    {
        private static readonly object sync = new object();
        private static readonly List<ServerRoom> rooms = new List<ServerRoom>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5055;
            // Listens on loopback over TCP only; Photon's own servers use port 5055 for UDP.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Game server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                Peer peer = new Peer(listener.AcceptTcpClient());
                Thread thread = new Thread(() => Serve(peer));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private static void Serve(Peer peer)
        {
            peer.Send(Wire.Pack("welcome", clock.Elapsed.TotalSeconds));
            try
            {
                while (true)
                {
                    object[] message = Wire.Read(peer.Stream);
                    lock (sync)
                    {
                        Handle(peer, message);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException))
                {
                    Console.Error.WriteLine(e);
                }
            }
            lock (sync)
            {
                Leave(peer);
            }
            peer.Close();
        }

        private static void Handle(Peer peer, object[] m)
        {
            ServerRoom room = peer.Room;
            switch ((string)m[0])
            {
                case "joinrandom":
                    foreach (ServerRoom candidate in rooms)
                    {
                        if (candidate.Open && candidate.Version == (string)m[1] && candidate.Peers.Count < candidate.MaxPlayers)
                        {
                            Join(peer, candidate, (string)m[2], (Hashtable)m[3]);
                            return;
                        }
                    }
                    peer.Send(Wire.Pack("joinfailed", 32760, "No match found"));
                    break;
                case "create":
                    ServerRoom created = new ServerRoom { Version = (string)m[1], MaxPlayers = (int)m[2], Open = true };
                    rooms.Add(created);
                    Join(peer, created, (string)m[3], (Hashtable)m[4]);
                    break;
                case "rpc":
                    byte[] rpc = Relayed(peer, m);
                    SendToOthers(peer, rpc);
                    if ((PhotonTargets)(int)m[1] == PhotonTargets.AllBuffered)
                    {
                        room.Buffer.Add(new KeyValuePair<int, byte[]>(peer.Actor, rpc));
                    }
                    break;
                case "inst":
                    byte[] inst = Relayed(peer, m);
                    SendToOthers(peer, inst);
                    room.Buffer.Add(new KeyValuePair<int, byte[]>(peer.Actor, inst));
                    break;
                case "props":
                    Peer owner = room.Peers.Find(p => p.Actor == (int)m[1]);
                    if (owner == null)
                    {
                        return;
                    }
                    foreach (KeyValuePair<object, object> entry in (Hashtable)m[2])
                    {
                        owner.Properties[entry.Key] = entry.Value;
                    }
                    SendToAll(room, Relayed(peer, m));
                    break;
                case "open":
                    room.Open = (bool)m[1];
                    break;
            }
        }

        private static void Join(Peer peer, ServerRoom room, string nickName, Hashtable properties)
        {
            room.LastActor++;
            peer.Room = room;
            peer.Actor = room.LastActor;
            peer.NickName = nickName;
            peer.Properties = properties;
            SendToAll(room, Wire.Pack("enter", peer.Actor, nickName, properties));
            room.Peers.Add(peer);
            object[] list = new object[room.Peers.Count];
            for (int i = 0; i < list.Length; i++)
            {
                Peer p = room.Peers[i];
                list[i] = new object[] { p.Actor, p.NickName, p.Properties };
            }
            peer.Send(Wire.Pack("joined", peer.Actor, list));
            foreach (KeyValuePair<int, byte[]> buffered in room.Buffer)
            {
                peer.Send(buffered.Value);
            }
        }

        private static void Leave(Peer peer)
        {
            ServerRoom room = peer.Room;
            if (room == null)
            {
                return;
            }
            peer.Room = null;
            room.Peers.Remove(peer);
            room.Buffer.RemoveAll(b => b.Key == peer.Actor);
            if (room.Peers.Count == 0)
            {
                rooms.Remove(room);
                return;
            }
            SendToAll(room, Wire.Pack("left", peer.Actor));
        }

        // A client's message as the others get it: the sender's actor number inserted after the name.
        private static byte[] Relayed(Peer sender, object[] m)
        {
            object[] relayed = new object[m.Length + 1];
            relayed[0] = m[0];
            relayed[1] = sender.Actor;
            Array.Copy(m, 1, relayed, 2, m.Length - 1);
            return Wire.Pack(relayed);
        }

        private static void SendToAll(ServerRoom room, byte[] data)
        {
            foreach (Peer p in room.Peers)
            {
                p.Send(data);
            }
        }

        private static void SendToOthers(Peer sender, byte[] data)
        {
            foreach (Peer p in sender.Room.Peers)
            {
                if (p != sender)
                {
                    p.Send(data);
                }
            }
        }

        private sealed class ServerRoom
        {
            public string Version;
            public int MaxPlayers;
            public bool Open;
            public int LastActor;
            public readonly List<Peer> Peers = new List<Peer>();
            public readonly List<KeyValuePair<int, byte[]>> Buffer = new List<KeyValuePair<int, byte[]>>();
        }

        // One connected client; what it is sent goes through its own writer thread.
        private sealed class Peer
        {
            public readonly TcpClient Tcp;
            public readonly NetworkStream Stream;
            public ServerRoom Room;
            public int Actor;
            public string NickName;
            public Hashtable Properties;
            private readonly BlockingCollection<byte[]> outgoing = new BlockingCollection<byte[]>();

            public Peer(TcpClient tcp)
            {
                Tcp = tcp;
                Tcp.NoDelay = true;
                Stream = tcp.GetStream();
                Thread writer = new Thread(Write);
                writer.IsBackground = true;
                writer.Start();
            }

            public void Send(byte[] data)
            {
                outgoing.Add(data);
            }

            public void Close()
            {
                outgoing.CompleteAdding();
                Tcp.Close();
            }

            private void Write()
            {
                try
                {
                    foreach (byte[] data in outgoing.GetConsumingEnumerable())
                    {
                        Stream.Write(data, 0, data.Length);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
