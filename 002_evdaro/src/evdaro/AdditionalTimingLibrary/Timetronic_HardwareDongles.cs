namespace evdaro.AdditionalTimingLibrary
{
}
