namespace App
{
    /// <summary>
    /// What one SIM slot of a phone holds.
    /// </summary>
    public struct SlotData
    {
        public SimCardInfo SimCard;
    }
}
