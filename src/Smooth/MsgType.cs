using Mirror;


namespace Smooth
{
    // *** INTERNAL ****
    public class MsgType
    {
        /// <summary>
        /// These ids sit just below short.MaxValue, 32767.
        /// </summary>
        public static short SmoothSyncFromServerToNonOwners = 32765;   // used internally
        public static short SmoothSyncFromOwnerToServer = 32766;   // used internally
    }

}
