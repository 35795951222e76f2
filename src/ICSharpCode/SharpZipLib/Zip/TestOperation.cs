namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Individual test being applied.
	/// </summary>
	public enum TestOperation
	{
		/// <summary>
		/// Setting up testing.
		/// </summary>
		Initialising=0,
		/// <summary>
		/// Testing an individual entries header
		/// </summary>
		EntryHeader=1,
		/// <summary>
		/// Testing an individual entries data
		/// </summary>
		EntryData=2,
		/// <summary>
		/// Testing an individual entry has completed.
		/// </summary>
		EntryComplete=3,
		/// <summary>
		/// Running miscellaneous tests
		/// </summary>
		MiscellaneousTests=4,
		/// <summary>
		/// Testing is complete
		/// </summary>
		Complete=5,
	}

	/// <summary>
	/// The strategy to apply to testing.
	/// </summary>
	public enum TestStrategy
	{
		/// <summary>
		/// Find the first error only.
		/// </summary>
		FindFirstError,
		/// <summary>
		/// Find all possible errors.
		/// </summary>
		FindAllErrors,
	}

	/// <summary>
	/// The operation in progress reported by a <see cref="ZipTestResultHandler"/> during testing.
	/// </summary>
	/// <seealso cref="ZipFile.TestArchive(bool, TestStrategy, ZipTestResultHandler)"></seealso>
	public delegate void ZipTestResultHandler(TestStatus status, string message);
}
