namespace CyviNo.Dat
{
	/// <summary>
	/// One file of a UDB's SupportFiles table, with where it lies in a repository and where it is
	/// downloaded from.
	/// </summary>
	public class UdbRow
	{
		public decimal ID { get; set; }
		public string FileName { get; set; }
		public long Crc { get; set; }
		public long FileLength { get; set; }
		public long CompressedCrc { get; set; }
		public long CompressedFileLength { get; set; }
		public string PathFromRepositoryRoot { get; set; }
		public string RelativeDownloadUrl { get; set; }
		public long Offset { get; set; }
	}
}
