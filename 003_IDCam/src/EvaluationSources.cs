/*
 * Names the possible sources recorded on an evaluation marker.
 */
using System.Reflection;

namespace IDCam
{
	[Obfuscation(Exclude = true)]
	public enum EvaluationSources
	{
		Manual,
		Impulse,
		Opti
	}
}
