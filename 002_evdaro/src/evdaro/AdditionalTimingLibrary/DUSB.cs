namespace evdaro.AdditionalTimingLibrary.DUSB { }
