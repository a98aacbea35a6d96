namespace AutotuningModule.AtCommand
{
    /// <summary>
    /// One auto-tuning frame: a function code and three data words. The link to the drive sends
    /// the words and writes the reply back into them; the subclasses give the words their fields.
    /// Replies carry the ready flag and the operation status in _data1 bits 0-2, which neither the
    /// control nor the buffer fields use.
    /// </summary>
    public class AtCommandBase
    {
        private readonly ushort AT_DT1_READY_MSK = 0x01 << 0;
        private readonly ushort AT_DT1_STATUS_MSK = 0x03 << 1;
        private readonly ushort AT_DT1_STATUS_IDX = 1;
        private readonly ushort AT_DT1_STATUS_CNT = 0x03;

        public enum FunctionCodes : int
        {
            Control = 0,
            Motion = 1,
            Config = 2,
            Buffer = 3,
            Rollback = 4,
            Save = 5
        }

        public enum ReadWriteTypes : int
        {
            Read = 0,
            Write = 1
        }

        protected ushort _data1;
        protected int _data2;
        protected int _data3;

        public AtCommandBase(FunctionCodes functionCode)
        {
            FunctionCode = functionCode;
        }

        public FunctionCodes FunctionCode { get; set; }

        public ushort Data1
        {
            get { return _data1; }
            set { _data1 = value; }
        }

        public int Data2
        {
            get { return _data2; }
            set { _data2 = value; }
        }

        public int Data3
        {
            get { return _data3; }
            set { _data3 = value; }
        }

        public bool IsReady
        {
            get { return (_data1 & AT_DT1_READY_MSK) != 0; }
            set { _data1 = (value) ? (ushort)(_data1 | AT_DT1_READY_MSK) : (ushort)(_data1 & ~(AT_DT1_READY_MSK)); }
        }

        public OperationStatusTypes OperationStatus
        {
            get { return (OperationStatusTypes)((_data1 >> AT_DT1_STATUS_IDX) & AT_DT1_STATUS_CNT); }
            set { _data1 = (ushort)((_data1 & ~(AT_DT1_STATUS_MSK)) | (((int)value << AT_DT1_STATUS_IDX) & AT_DT1_STATUS_MSK)); }
        }
    }
}
