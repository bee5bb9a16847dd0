namespace GenericDataAccess.Moments
{
    /// <summary>
    /// The kinds of moment. The screens name some kinds differently (a photo is a Pic, a catch is
    /// a Fish, ...), so those names share the value of the kind.
    /// </summary>
    public enum MomentType
    {
        Geo,
        Photo,
        Fish,
        Hazard,
        Speed,
        Fuel,
        Geotag = Geo,
        Location = Geo,
        Pic = Photo,
        Catch = Fish,
        Buoy = Hazard,
        SpeedRPM = Speed
    }
}
