/*
 * Creates a save command carrying only its function code, with no payload fields.
 */
namespace AutotuningModule.AtCommand
{
    public class AtCommandSave : AtCommandBase
    {
        public AtCommandSave()
            : base(FunctionCodes.Save)
        {
            return;
        }
    }
}
