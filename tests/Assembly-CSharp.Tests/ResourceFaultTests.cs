using System.Threading;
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

	// An answer that is no image (the API's text, a table) carries no texture; a download keeps an image size only for images.
	[Fact]
	public void TextAnswerCarriesNoImage()
	{
		string path = System.IO.Path.GetTempFileName();
		System.IO.File.WriteAllText(path, "not an image");
		IHttpData answer = null;
		Http.Request("file://" + path, null, null, d => answer = d, null, null, false);
		for (int i = 0; answer == null && i < 500; i++) { Http.Process(); Thread.Sleep(10); }
		System.IO.File.Delete(path);
		Assert.NotNull(answer);
		Assert.Null(answer.Image);
	}
}
