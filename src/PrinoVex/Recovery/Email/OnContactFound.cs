namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Reports the progress of a read, in percent, with the number of contacts found so far.
    /// </summary>
    public delegate void OnContactFound(int percent, int contactCount);

    /// <summary>
    /// Reports the progress of an export, in percent, with the number of contacts.
    /// </summary>
    public delegate void OnExportOperation(int percent, int contactCount);
}
