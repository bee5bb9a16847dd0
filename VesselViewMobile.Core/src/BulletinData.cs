/// <summary>
/// Four data kinds. FL_LPH shares GPH's value 0, so they compare equal.
/// </summary>
public enum BulletinData
{
    GPH,
    MPH,
    MPG,
    RPM,
    FL_LPH = GPH
}
