using System;
using Xunit;

// The builder's catalogue facts as the brick info view waits on them.
public class BuilderDragTests
{
	// A part's first pick: the model tells its views when the catalogue entry comes, and then the
	// price asked on that news comes.
	[Fact]
	public void AFirstPickShowsThePrice()
	{
		AppDomain domain = AppDomain.CreateDomain("BuilderDragPrice", null, AppDomain.CurrentDomain.SetupInformation);
		try
		{
			domain.DoCallBack(() => {
				using (StandIn services = new StandIn("OnlineServices"))
				{
					PriviNexAPIClient.ServiceURL = "http://127.0.0.1:" + services.Port;
					LDrawModel model = ModelLibrary.Instance.getModelForFileName("3023.dat");
					bool told = false;
					EventDelegate.Add(model.onPriceInfoModified, () => told = true);
					Assert.Null(BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo("3023.dat", 5));
					for (int i = 0; i < 500 && !told; i++)
						System.Threading.Thread.Sleep(10);
					Assert.True(told);
					for (int i = 0; i < 500 && BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo("3023.dat", 5) == null; i++)
						System.Threading.Thread.Sleep(10);
					Assert.Equal(0.04, BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo("3023.dat", 5).getPrice(true), 3);
				}
			});
		}
		finally { AppDomain.Unload(domain); }
	}
}
