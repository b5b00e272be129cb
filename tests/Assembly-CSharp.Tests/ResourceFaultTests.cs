using Torteza;
using Torteza.Net;
using Torteza.Resource;
using Xunit;

[Collection("Engine")]
public class ResourceFaultTests
{
	[Fact]
	public void UpdateOnlyLoaderStartsOnceAfterListFails()
	{
		AppConfig.SetCustomResourceDomain("http://127.0.0.1:9");
		bool? finished = null;
		FileDownLoader loader = ResourceManager.DownloadNativeFile("none.bin", (ok, name) => finished = ok, true, 0, true);
		// The list request fails: the queued loader is started once and skips the file. Started a
		// second time it would issue a request from inside this call (and the cancel loop breaks).
		Http.CancelAllRequest();
		Http.CancelAllRequest();	// cancels whatever the loader started
		Assert.Null(finished);
		Assert.False(loader.IsError);
		AppConfig.SetCustomResourceDomain(null);
	}
}
