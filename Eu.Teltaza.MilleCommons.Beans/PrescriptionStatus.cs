namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Contains the status codes and their Descriptions.
    /// </summary>
    /// <remarks>
    /// Values and Descriptions are compared with strings in resource file. You can not add codes here.
    /// </remarks>
    public enum PrescriptionStatus
    {
        /// <summary>
        /// Numeric values follow declaration order, 0 through 13. Inserting or reordering members
        /// shifts every later value.
        /// </summary>
        N, // 0
        S, // 1
        P, // 2
        D, // 3
        E, // 4
        I, // 5
        W, // 6
        O, // 7
        U, // 8
        L, // 9
        Sent, // 10 inviata
        Printed, // 11 stampata rossa
        Deleted, // 12 cancellata
        Suspended // 13 sospesa
    }
}
