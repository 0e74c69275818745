/*
 * Names where a training measurement is taken and which quantity it yields.
 */
namespace evdaro.Communication.Timing.Daldemex
{
    public enum TrainingRefMeasurementPoints
    {
        Start,
        Intermediate,
        Finish
    }

    public enum TrainingRefmeasurementTypes
    {
        Runtime,
        Speed,
        Section
    }
}
