/*
 * Defines the event handler shapes that timing code uses to report results, and the enums those
 * handlers carry. Each of the seven delegates takes the sender first. The remaining parameters are
 * some mix of bib, course, stage, rank and time.
 */
using System;

using evdaro.Shared.General;

namespace evdaro.Communication.Timing
{
    public delegate void BibCourseEventHandler(object sender, int bib, Courses course, StageTypes selection);
    public delegate void BibRankTimeEventHandler(object sender, int bib, int rank, evdaro.Competition.Time time);
    public delegate void BibStagedEventHandler(object sender, int bib, StageTypes selection);
    public delegate void BibTODEventHandler(object sender, int bib, evdaro.Competition.Time tod);
    /// <summary>
    /// Carries the same values as BibCourseEventHandler except that a time replaces the stage.
    /// </summary>
    public delegate void BibTimeCourseEventHandler(object sender, int bib, Courses course, evdaro.Competition.Time time);
    public delegate void BibTimeEventHandler(object sender, int bib, evdaro.Competition.Time time);
    public delegate void CourseTimeEventHandler(object sender, Courses course, evdaro.Competition.Time time);

    public enum Courses
    {
        Red,
        Blue,
        Left
    }

    public enum StageTypes
    {
        Start,
        Finish
    }

    /// <summary>
    /// Seven channel kinds numbered 0 to 6 in declaration order.
    /// </summary>
    public enum ChannelTypes
    {
        Regular,
        Duplicated,
        Deleted,
        Manually,
        Memory,
        Blocked,
        Flanke
    }
}
