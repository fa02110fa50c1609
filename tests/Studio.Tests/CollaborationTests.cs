using System;
using UnityEngine;
using Xunit;

// A host and a builder in one process: each manager has its own id; BelleMex holds one loaded
// file at a time, so the host's file is brought back (as a tab switch does) before it edits.
public class CollaborationTests : IDisposable
{
	readonly StandIn relay = new StandIn("GameServer");
	readonly CollaborationManager host;
	readonly CollaborationManager builder;
	readonly LDrawFile hostFile;

	public CollaborationTests()
	{
		// Two programs, each with its own two connections to the relay, in one process.
		System.Net.ServicePointManager.DefaultConnectionLimit = 4;
		CollaborationManager.GameServerIP = "127.0.0.1";
		CollaborationManager.GameServerPort = relay.Port;
		BelleMexWrapper.Instance.newEmptyModel();
		hostFile = BelleMex.Instance.LoadedFile;
		host = NewManager("host");
		builder = NewManager("builder");
	}

	static CollaborationManager NewManager(string id)
	{
		CollaborationManager manager = new GameObject(id).AddComponent<CollaborationManager>();
		manager.myId = id;
		return manager;
	}

	public void Dispose()
	{
		UnityEngine.Object.DestroyImmediate(builder.gameObject);
		UnityEngine.Object.DestroyImmediate(host.gameObject);
		relay.Dispose();
		System.Net.ServicePointManager.DefaultConnectionLimit = 2;
	}

	static void RunFramesUntil(Func<bool> done)
	{
		for (DateTime end = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < end; )
		{
			PlayerLoopHost.RunFrame();
			System.Threading.Thread.Sleep(20);
		}
		Assert.True(done());
	}

	void JoinOnLoopback()
	{
		int port = StandIn.FreePort();
		CollaborationManager.current = host;
		host.host(port, "pw");
		// The host starts listening on its own thread.
		RunFramesUntil(() => Array.Exists(System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(), e => e.Port == port));
		builder.join("127.0.0.1", port);
		RunFramesUntil(() => builder.isConnected && host.idToBuilderNameDic.ContainsKey("builder"));
	}

	// Edits go through BelleMexWrapper on the loaded file of the manager that is current.
	void Edit(CollaborationManager manager, LDrawFile file, Action edit)
	{
		BelleMex.Instance.openModelByLDrawFile(file);
		CollaborationManager.current = manager;
		edit();
	}

	// The chat line is typed in the host's chat window (its field clicked) and sent with Return, which
	// empties the field.
	[Fact]
	public void BrickAddedOnHostAppearsAtBuilderAndChatArrives()
	{
		JoinOnLoopback();

		LDrawPart brick = new LDrawPart("3001.dat");
		brick.ColorCode = 4;
		Edit(host, hostFile, () => BelleMexWrapper.Instance.addBrick(brick));
		GameObject root = new GameObject("UI Root", typeof(UIRoot), typeof(UIPanel));
		ChatWindow chat = ChatWindow.Instantiate();
		try
		{
			PlayerLoopHost.RunFrame();
			UICamera.Click(chat.transform.Find("Panel/MessageInputArea").gameObject);
			UIInput.selection.Insert("hello");
			UICamera.Key(KeyCode.Return);
			Assert.Equal("", UIInput.selection.value);

			RunFramesUntil(() => builder.chatMsgList.Count == 1 && builder.TargetFile.ActiveModel.LastStep.SubParts.Count == 1);
			LDrawPart received = builder.TargetFile.ActiveModel.LastStep.SubParts[0];
			Assert.Equal("3001.dat 4", received.PartName + " " + received.ColorCode);
			Assert.Equal("hello", builder.chatMsgList[0].chatString);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(chat.gameObject);
			UnityEngine.Object.DestroyImmediate(root);
		}
	}

	// Builders connecting while the host sends: each is taken into the host's set on the listening
	// thread as the host's own edits and chat go out to the set on the main thread.
	[Fact]
	public void HostSendsWhileBuildersConnect()
	{
		int port = StandIn.FreePort();
		CollaborationManager.current = host;
		host.host(port, "pw");
		RunFramesUntil(() => Array.Exists(System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(), e => e.Port == port));
		var sockets = new System.Collections.Generic.List<System.Net.Sockets.TcpClient>();
		var connecting = new System.Threading.Thread(() => {
			for (int i = 0; i < 20; i++)
			{
				sockets.Add(new System.Net.Sockets.TcpClient("127.0.0.1", port));
				System.Threading.Thread.Sleep(20);
			}
		});
		try
		{
			connecting.Start();
			for (DateTime end = DateTime.Now.AddSeconds(2); DateTime.Now < end; )
				host.sendChatMessage("hello");
		}
		finally
		{
			connecting.Join();
			sockets.ForEach(s => s.Close());
		}
	}

	// The other way: the host applies a builder's change (and passes it on); a builder who leaves
	// is dropped from the host's list.
	[Fact]
	public void BuildersDeletionReachesHostAndLeavingDropsHim()
	{
		Edit(host, hostFile, () => BelleMexWrapper.Instance.addBrick(new LDrawPart("3001.dat")));
		JoinOnLoopback();

		LDrawFile builderFile = builder.TargetFile;
		Edit(builder, builderFile, () => BelleMexWrapper.Instance.removeBrick(builderFile.ActiveModel.LastStep.SubParts[0]));
		RunFramesUntil(() => hostFile.ActiveModel.LastStep.SubParts.Count == 0);

		builder.Close();
		RunFramesUntil(() => !host.idToBuilderNameDic.ContainsKey("builder"));
	}

	// Build Together, Host: the password window opened from the Host/Join window (whose tag filter is
	// still on) takes the keyboard, and the password typed there and sent with Return is the session's.
	[Fact]
	public void HostsPasswordWindowTakesTheKeyboardAndItsTextHostsTheSession()
	{
		using (StandIn services = new StandIn("OnlineServices"))
		{
			string serviceURL = PriviNexAPIClient.ServiceURL;
			PriviNexAPIClient.ServiceURL = "http://127.0.0.1:" + services.Port;
			GameObject menu = new GameObject("Menu", typeof(MenuHandler));
			GameObject root = new GameObject("UI Root", typeof(UIRoot), typeof(UIPanel));
			new GameObject("PanelForOverlay", typeof(UIPanel)).transform.SetParent(root.transform);
			try
			{
				Assert.True(PriviNexManager.Instance.logIn("tester", "tester-pass"));
				CollaborationManager.current = host;
				MenuHandler.BuildTogetherPort = StandIn.FreePort();
				menu.GetComponent<MenuHandler>().handleMenuSelection("Build Together");
				PlayerLoopHost.RunFrame();
				UICamera.Click(GameObject.Find("YesNoWindow(Clone)").transform.Find("Panel/Yes").gameObject);
				TextInputWindow window = UnityEngine.Object.FindObjectOfType<TextInputWindow>();
				Assert.Same(window.input, UIInput.selection);
				UIInput.selection.Insert("pw");
				UICamera.Key(KeyCode.Return);

				builder.join(PriviNexManager.Instance.UserId, "pw");
				RunFramesUntil(() => host.isConnected && builder.isConnected);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(menu);
				UnityEngine.Object.DestroyImmediate(root);
				PriviNexManager.Instance.logOut();
				PriviNexAPIClient.ServiceURL = serviceURL;
			}
		}
	}

	[Fact]
	public void RelayJoinsWithThePasswordAndRefusesAWrongOne()
	{
		CollaborationManager.current = host;
		host.host(StandIn.FreePort(), "pw");
		builder.join(PriviNexManager.Instance.UserId, "pw");
		RunFramesUntil(() => builder.isConnected);

		CollaborationManager intruder = NewManager("intruder");
		try
		{
			bool closed = false;
			intruder.onClosed += () => closed = true;
			intruder.join(PriviNexManager.Instance.UserId, "wrong");
			RunFramesUntil(() => closed);
			Assert.False(intruder.isConnected);
			Assert.Equal(new[] { "host", "builder" }, host.idToBuilderNameDic.Keys);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(intruder.gameObject);
		}
	}

	// A builder who joined through the relay is closed when the relay goes away.
	[Fact]
	public void BuilderThroughTheRelayIsClosedWhenTheRelayStops()
	{
		bool closed = false;
		builder.onClosed += () => closed = true;
		using (StandIn ownRelay = new StandIn("GameServer"))
		{
			CollaborationManager.GameServerPort = ownRelay.Port;
			CollaborationManager.current = host;
			host.host(StandIn.FreePort(), "pw");
			builder.join(PriviNexManager.Instance.UserId, "pw");
			RunFramesUntil(() => builder.isConnected);
		}
		RunFramesUntil(() => closed);
		Assert.False(builder.isConnected);
	}

	// A connection made from an address ("tcp://host:port") carries messages as one made from a socket.
	[Fact]
	public void ConnectionMadeFromAnAddressCarriesAChatLine()
	{
		var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		CollaborationClientHandler sender = new CollaborationClientHandler("tcp://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
		CollaborationClientHandler receiver = new CollaborationClientHandler(listener.AcceptTcpClient());
		Collaboration_Chat received = null;
		receiver.onReceiveMsg = msg => received = (Collaboration_Chat)msg.messageA;
		try
		{
			sender.send(new Collaboration_Chat { initiatorId = "builder", chatString = "hello" });
			RunFramesUntil(() => received != null);
			Assert.Equal("hello", received.chatString);
		}
		finally
		{
			sender.terminate();
			receiver.terminate();
			listener.Stop();
		}
	}
}
