// Stand-in for the CRC32 checksum class Storage.cs calls (Initialize/Update/GetValue); DotNetZip's Ionic.Crc.CRC32 does the work.
public class CRC32
{
	private Ionic.Crc.CRC32 crc = new Ionic.Crc.CRC32();

	public void Initialize()
	{
		crc.Reset();
	}

	public void Update(byte[] buffer, int offset, int count)
	{
		crc.SlurpBlock(buffer, offset, count);
	}

	public long GetValue()
	{
		return (uint)crc.Crc32Result;
	}
}
