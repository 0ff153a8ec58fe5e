using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using NetworkedCombatEngine;

namespace MessageBrockerSystem
{
	//A message between the two sides of a network game
	public class Message
	{
		public Player Sender;
		public int Code;
		public object Data;
		
		public Message(Player sender, int code, object data)
		{
			Sender = sender;
			Code = code;
			Data = data;
		}
	}
	
	//Sends messages to the opponent through the game server, and receives its messages; a line a message:
	//channel|sender|code|data. Codes: 0 the level, 1 an action, 2 ready, 3 the winner's; from the server: paired, left
	public class MessageBroker
	{
		public const int Paired = 4;
		public const int Left = 5;
		
		private static MessageBroker instance = new MessageBroker();
		
		//this side's player, as the server paired it: 1 green, 2 red
		public int PlayerId;
		
		private TcpClient client;
		private StreamWriter writer;
		private Queue<Message> received = new Queue<Message>();
		
		public static MessageBroker Instance
		{
			get
			{
				return instance;
			}
		}
		
		//connects to the game server that GAME_SERVER names as host:port, on this machine by default
		public void Connect()
		{
			Disconnect();
			string[] address = (Environment.GetEnvironmentVariable("GAME_SERVER") ?? "127.0.0.1:8072").Split(':');
			client = new TcpClient(address[0], int.Parse(address[1]));
			writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
			StreamReader reader = new StreamReader(client.GetStream());
			new Thread(() => Read(reader)) { IsBackground = true }.Start();
		}
		
		private void Read(StreamReader reader)
		{
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] parts = line.Split(new[] { '|' }, 4);
					lock (received)
					{
						received.Enqueue(new Message(null, int.Parse(parts[2]), parts[3]));
					}
				}
			}
			catch (Exception)
			{
			}
		}
		
		public Message Receive()
		{
			lock (received)
			{
				return received.Count > 0 ? received.Dequeue() : null;
			}
		}
		
		public void ForceSendMessage(string channel, Message message)
		{
			writer.WriteLine(channel + "|" + (message.Sender == null ? 0 : message.Sender.Id) + "|" + message.Code + "|" + message.Data);
		}
		
		public void Disconnect()
		{
			if (client != null)
			{
				client.Close();
				client = null;
			}
			lock (received)
			{
				received.Clear();
			}
		}
	}
}
