using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ConnectivityTests : System.IDisposable
{
	// A field of points 10 apart, "rows" by "columns", that joins at every second point.
	static string Field(int type, string origin, int height, int width, string joining, string other)
	{
		List<string> items = new List<string>();
		for (int i = 0; i <= height; i++)
			for (int j = 0; j <= width; j++)
				items.Add(i % 2 == 0 && j % 2 == 0 ? joining : other);
		return type + " 0 " + origin + " 1 0 0 0 1 0 0 0 1 " + height + " " + width + " " + string.Join(",", items);
	}

	// The 2x4 brick's eight studs on its top (y 0); the 1x2 plate's two holes under it (y 8).
	static readonly string BrickStuds = Field(3, "-30 0 -10", 2, 6, "10:4", "-1:0");
	static readonly string PlateHoles = Field(2, "-10 8 0", 0, 2, "10:4", "0:0");

	// One line of each kind, as the kinds write it.
	static readonly string[] EachKind =
	{
		"0 6 0 -4 0 1 0 0 0 1 0 0 0 1 1 0 2 0 1",
		"1 0 0 0 0 1 0 0 0 1 0 0 0 1",
		PlateHoles,
		BrickStuds,
		"4 1 0 0 0 0 0 1 0 1 0 -1 0 0 1 pin",
		"6 0 0 0 0 1 0 0 0 1 0 0 0 1 90.000 -90.000 45.000 -45.000 1 h",
		"8 0 0 0 0 1 0 0 0 1 0 0 0 1 0 1 1.5",
	};

	static List<IConnectivity> Parse(string line)
	{
		return new List<IConnectivity> { (IConnectivity)Connectivity.parseConnectivity(line) };
	}

	GameObject m_worldObject;
	List<LDrawPart> m_parts;

	// The 2x4 brick with a 1x2 plate on top of it and another plate beside, in a world of their
	// own; their connectivity is the shipped files' (data/ldraw/connectivity), which come before an
	// opened file's own (the .conn entries of its archive).
	void PlaceBrickAndPlates()
	{
		for (int wait = 0; !(ConnectivityLibrary.Instance.isConnectivityForModelLoaded("3001.dat") && ConnectivityLibrary.Instance.isConnectivityForModelLoaded("3023.dat")) && wait < 500; wait++)
			System.Threading.Thread.Sleep(10);
		ConnectivityLibrary.Instance.loadedCustomConnectivityMap = new Dictionary<string, List<IConnectivity>>
		{
			{ "3001.conn", Parse(BrickStuds) },
			{ "3023.conn", Parse(PlateHoles) },
		};
		LDrawFile file = new LDrawFile();
		file.initWithLines(new[]
		{
			"1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat",
			"1 1 20 -8 10 1 0 0 0 1 0 0 0 1 3023.dat",
			"1 2 60 -8 10 1 0 0 0 1 0 0 0 1 3023.dat",
		});
		m_parts = file.SubModels[0].SubLDrawPartsList;
		m_worldObject = new GameObject("World");
		m_worldObject.SetActive(false);
		GameWorld.Current = m_worldObject.AddComponent<GameWorld>();
		GameWorld.Current.LDrawPartToDrawableElementDic = new Dictionary<LDrawPart, DrawableElement>();
		GlobalConnectivityManager.Instance.initEventListenerForGameWorld();
		foreach (LDrawPart part in m_parts)
		{
			GameWorld.Current.LDrawPartToDrawableElementDic.Add(part, null);
			GlobalConnectivityManager.Instance.addPart(part);
		}
	}

	public void Dispose()
	{
		if (m_worldObject == null)
			return;
		GameWorld.Current = null;
		Object.DestroyImmediate(m_worldObject);
		m_parts[0].Model.ConnectivityList = null;
		m_parts[1].Model.ConnectivityList = null;
		ConnectivityLibrary.Instance.loadedCustomConnectivityMap = new Dictionary<string, List<IConnectivity>>();
	}

	[Fact]
	public void StudMeetsTheHoleOfAPartOnTopAndNotOfOneBeside()
	{
		PlaceBrickAndPlates();

		ICollection<LDrawPart> connected = GlobalConnectivityManager.Instance.getConnectedParts(m_parts[0]);

		Assert.Contains(m_parts[1], connected);
		Assert.DoesNotContain(m_parts[2], connected);
	}

	[Fact]
	public void PartMovedAwayNoLongerMeets()
	{
		BelleMex.Instance.newEmptyModel();
		PlaceBrickAndPlates();
		Assert.Contains(m_parts[1], GlobalConnectivityManager.Instance.getConnectedParts(m_parts[0]));

		BelleMex.Instance.translateABrick(m_parts[1], new Vector3(20f, -16f, -10f));

		Assert.DoesNotContain(m_parts[1], GlobalConnectivityManager.Instance.getConnectedParts(m_parts[0]));
	}

	[Fact]
	public void WhichConnectionsJoin()
	{
		// A stud joins a hole facing its way, of an altitude it fits, with its whole area; never
		// another stud.
		MatrixItem stud = Point("3 0 0 0 0 1 0 0 0 1 0 0 0 1 0 0 10:4");
		Assert.True(stud.isConnectableWithTransform(Point("2 0 0 0 0 1 0 0 0 1 0 0 0 1 0 0 20:4")));
		Assert.False(stud.isConnectableWithTransform(Point("2 0 0 0 0 1 0 0 0 -1 0 0 0 -1 0 0 10:4")));
		Assert.False(stud.isConnectableWithTransform(Point("2 0 0 0 0 1 0 0 0 1 0 0 0 1 0 0 40:4")));
		Assert.False(Point("3 0 0 0 0 1 0 0 0 1 0 0 0 1 0 0 10:2").isConnectableWithTransform(Point("2 0 0 0 0 1 0 0 0 1 0 0 0 1 0 0 10:4")));
		Assert.False(stud.isConnectableWithTransform(Point("3 0 0 0 0 1 0 0 0 1 0 0 0 1 0 0 10:4")));
		// The other kinds join the other half of their pair (subtypes 2k and 2k + 1) only.
		Connectivity fixed0 = (Connectivity)Connectivity.parseConnectivity("4 0 0 0 0 1 0 0 0 1 0 0 0 1 0 a");
		Assert.True(fixed0.isConnectableWithTransform((Connectivity)Connectivity.parseConnectivity("4 1 0 0 0 1 0 0 0 1 0 0 0 1 0 a")));
		Assert.False(fixed0.isConnectableWithTransform((Connectivity)Connectivity.parseConnectivity("4 0 0 0 0 1 0 0 0 1 0 0 0 1 0 a")));
		Assert.False(fixed0.isConnectableWithTransform((Connectivity)Connectivity.parseConnectivity("4 3 0 0 0 1 0 0 0 1 0 0 0 1 0 a")));
		// A hinge placed by a part's transform joins its pair where it is, not one 40 off behind it.
		Connectivity hinge0 = (Connectivity)Connectivity.parseConnectivity("6 0 0 0 0 1 0 0 0 1 0 0 0 1 90.000 -90.000 45.000 -45.000 1 h");
		Assert.True(hinge0.isConnectableWithTransform(Matrix4x4.identity, (Connectivity)Connectivity.parseConnectivity("6 1 0 0 0 1 0 0 0 1 0 0 0 1 90.000 -90.000 45.000 -45.000 1 h")));
		Assert.False(hinge0.isConnectableWithTransform(Matrix4x4.identity, (Connectivity)Connectivity.parseConnectivity("6 1 -40 -40 -40 1 0 0 0 1 0 0 0 1 90.000 -90.000 45.000 -45.000 1 h")));
	}

	static MatrixItem Point(string line)
	{
		Connectivity field = (Connectivity)Connectivity.parseConnectivity(line);
		return field is Stud ? ((Stud)field).MatrixItems[0, 0] : ((Hole)field).MatrixItems[0, 0];
	}

	[Fact]
	public void EachKindReadsBackWhatItWrote()
	{
		MemoryStream stream = new MemoryStream();
		foreach (string line in EachKind)
		{
			Connectivity conn = (Connectivity)Connectivity.parseConnectivity(line);
			Assert.Equal(line, conn.write());
			byte[] bytes = conn.writeBytes();
			stream.Write(bytes, 0, bytes.Length);
		}

		// Read as the library reads a part's .conn file from the custom connectivity folder.
		Directory.CreateDirectory(StudioPathInfoManager.CustomConnectivityDir);
		File.WriteAllBytes(StudioPathInfoManager.CustomConnectivityDir + "eachkind.conn", stream.ToArray());
		ConnectivityLibrary.Instance.LoadCustomConnectivity();
		for (int wait = 0; !ConnectivityLibrary.Instance.isConnectivityForModelLoaded("eachkind.dat") && wait < 500; wait++)
			System.Threading.Thread.Sleep(10);
		List<IConnectivity> read = ConnectivityLibrary.Instance.getConnectivityForName("eachkind.dat");

		Assert.Equal(EachKind.Length, read.Count);
		for (int i = 0; i < EachKind.Length; i++)
			Assert.Equal(((Connectivity)Connectivity.parseConnectivity(EachKind[i])).writeBytes(), ((Connectivity)read[i]).writeBytes());
	}
}
