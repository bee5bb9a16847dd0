namespace GenericDataAccess.Checklist
{
    /// <summary>
    /// The default checklists, named as their stored names read without spaces and hyphens.
    /// </summary>
    public enum ChecklistType
    {
        PreDepartureChkList,
        EquipmentPreDepartureChkList,
        WinterizingChkList,
        AISPrevention
    }
}
