/*
 * Holds one force plate's raw samples together with their data version and plate identifier, and
 * checks them by asking each sample to validate itself. The constructor rejects a null sample
 * collection, so a built instance always has Frames. Errors found on the wrapper itself are
 * gathered into one message and thrown as a ValidationException before any sample is checked.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelraLin.MotionCatalyst.DomainModel;

namespace MelraLin.Collect.Core.ForcePlate
{
    public class ForceDataRaw : IValidate
    {
        public readonly ForcePlateDataVersion ForcePlateDataVersion;
        public readonly IReadOnlyCollection<ForceSample> Frames;

        public ForceDataRaw(ForcePlateDataVersion forcePlateDataVersion, ForcePlateIdentifier identifier, IReadOnlyCollection<ForceSample> rawData)
        {
            Frames = rawData ?? throw new ArgumentNullException(nameof(rawData));
            ForcePlateDataVersion = forcePlateDataVersion;
            Identifier = identifier;
        }

        public ForcePlateIdentifier Identifier { get; }

        public void Validate()
        {
            var errors = new StringBuilder();

            if (Frames == null)
            {
                errors.AppendLine("The Frames property is null");
            }

            if (errors.ToString().Length > 0)
            {
                throw new ValidationException(errors.ToString());
            }

            // Samples are validated in order; the first one that throws stops the loop, and that
            // exception reaches the caller. Nothing inside the loop adds to errors, and an empty
            // collection passes.
            foreach (var forceSample in Frames)
            {
                forceSample.Validate();
            }

            if (errors.ToString().Length > 0)
            {
                throw new ValidationException(errors.ToString());
            }
        }
    }
}
