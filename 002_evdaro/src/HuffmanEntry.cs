/// <summary>
/// The inflater stores a code length in Value before calling DeflateTables.hdp.
/// </summary>
internal struct HuffmanEntry
{
	public int Code;

	public int Value;
}
