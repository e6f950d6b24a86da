/*
 * Carries a permission request's outcome: whether it succeeded and whether the denial is
 * permanent, both set through the constructor.
 */
namespace VelraDor
{
    public struct PermissionResultArg
    {
        public bool Success { get; set; }
        public bool PermanentlyDenied { get; set; }

        public PermissionResultArg(bool success, bool permanentlyDenied) 
        {
            Success = success;
            PermanentlyDenied = permanentlyDenied;
        }
    }
}
