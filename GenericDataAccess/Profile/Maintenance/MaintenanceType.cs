namespace GenericDataAccess.Profile.Maintenance
{
    /// <summary>
    /// The maintenance items, named as their short names read without spaces.
    /// </summary>
    public enum MaintenanceType
    {
        Oil,
        Belt,
        Anodes,
        FuelFilter,
        SparkPlugs,
        Thermostat,
        GearCaseLube,
        Impeller
    }
}
