using System;

namespace BrightIdeasSoftware
{
	/// <summary>
	/// This delegate can be used to convert an aspect to a string.
	/// </summary>
	/// <param name="value">The aspect to be converted</param>
	/// <returns>The string representation of the aspect</returns>
	/// <remarks>
	/// <para>
	/// If is useful for global handling of aspect to string conversions.
	/// If you set it on the ObjectListView, you will not need to install handlers
	/// for AspectToStringConvert events.
	/// </para>
	/// <para>If you return null from this delegate, the default conversion process will be used.</para>
	/// <para>
	/// Do not alter the list or sort during this event.
	/// </para>
	/// </remarks>
	/// <example>
	/// myList.AspectToStringConverter = delegate(object value) {
	///	    return String.Format("--{0}--", value);
	/// };
	/// </example>
	public delegate string AspectToStringConverterDelegate(object value);
}
