// Stands in for the obfuscator's missing string table aek: hcw(n) returns the token "hcw(n)".
/// <summary>
/// The obfuscator's string table is missing: each hidden string stays the token it was given,
/// e.g. "hcw(3510)".
/// </summary>
internal static class aek
{
	internal static string hcw(int id) => "hcw(" + id + ")";
}
