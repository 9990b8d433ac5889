/*
 * Maps numeric checkpoint type ids to singleton type objects that carry a prompt suffix and an
 * image flag. Each subclass constructor registers its instance in a static dictionary keyed by id.
 * FromTypeId looks ids up there and falls back to Unknown.
 */
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections
{
    public abstract class CheckpointType : ICheckpointType
    {
        /// <summary>
        /// Must stay declared above the instance fields: static initializers run in textual order,
        /// and the constructors below write into this dictionary.
        /// </summary>
        private static IDictionary<int, ICheckpointType> KnownCheckpointTypes = new Dictionary<int, ICheckpointType>();

        public static ICheckpointType Checkbox = new CheckboxCheckpointType();
        public static ICheckpointType Photo = new PhotoCheckpointType();
        public static ICheckpointType Mileage = new MileageCheckpointType();
        public static ICheckpointType Numeric = new NumericCheckpointType();
        public static ICheckpointType Alphanumeric = new AlphanumericCheckpointType();
        public static ICheckpointType Signature = new SignatureCheckpointType();
        /// <summary>
        /// Registers under -1, so FromTypeId(-1) also returns Unknown.
        /// </summary>
        public static ICheckpointType Unknown = new UnknownCheckpointType();

        /// <summary>
        /// Example: 3 returns Mileage and 2 returns Photo; any id without a registered type, such
        /// as 0 or 7, returns Unknown.
        /// </summary>
        public static ICheckpointType FromTypeId(int typeId)
        {
            ICheckpointType checkpointType;
            if(!KnownCheckpointTypes.TryGetValue(typeId, out checkpointType))
            {
                return Unknown;
            }

            return checkpointType;
        }

        /// <summary>
        /// Uses the indexer, not Add, so a second type with the same id replaces the first instead
        /// of throwing.
        /// </summary>
        protected CheckpointType(int typeId)
        {
            KnownCheckpointTypes[typeId] = this;
        }

        /// <summary>
        /// Defaults for every type; only Mileage overrides the suffix, and only Photo and Signature
        /// override the image flag.
        /// </summary>
        public virtual string PromptSuffix => string.Empty;

        public virtual bool IsImageType => false;

        private class UnknownCheckpointType : CheckpointType
        {
            public UnknownCheckpointType() : base(-1) { }
        }

        private class CheckboxCheckpointType : CheckpointType
        {
            public CheckboxCheckpointType() : base(1) { }
        }

        private class PhotoCheckpointType : CheckpointType
        {
            public PhotoCheckpointType() : base(2) { }
            public override bool IsImageType => true;
        }

        private class MileageCheckpointType : CheckpointType
        {
            public MileageCheckpointType() : base(3) { }

            /// <summary>
            /// Text shown after the prompt for mileage entries.
            /// </summary>
            public override string PromptSuffix => "miles";
        }

        private class NumericCheckpointType : CheckpointType
        {
            public NumericCheckpointType() : base(4) { }
        }

        private class AlphanumericCheckpointType : CheckpointType
        {
            public AlphanumericCheckpointType() : base(5) { }
        }

        private class SignatureCheckpointType : CheckpointType
        {
            public SignatureCheckpointType() : base(6) { }
            /// <summary>
            /// Signatures count as image types, like photos.
            /// </summary>
            public override bool IsImageType => true;
        }
    }
}
