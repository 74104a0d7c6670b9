namespace Template
{
    /// <summary>
    /// The upgrades of the idle game: the rate and two capacities of each stage, and the product value.
    /// </summary>
    public enum IdleUpgrade
    {
        InputRate,
        InputCapacity1,
        InputCapacity2,
        ProcessingRate,
        ProcessingCapacity1,
        ProcessingCapacity2,
        OutputRate,
        OutputCapacity1,
        OutputCapacity2,
        Product
    }
}
