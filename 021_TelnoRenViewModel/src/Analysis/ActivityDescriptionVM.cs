/*
 * Wraps an activity description from the domain model so views can read its text, group, activity
 * and feature flags as read-only properties. Equality and hashing follow the wrapped description,
 * so two wrappers built around equal descriptions count as the same item.
 */
using System.Diagnostics;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// The debugger shows the wrapped activity value instead of the type name.
    /// </summary>
    [DebuggerDisplay("{Activity}")]
    public sealed class ActivityDescriptionVM : ReactiveObject, IActivityDescriptionVM
    {
        private readonly ActivityDescription _activityDescription;

        public ActivityDescriptionVM(ActivityDescription activityDescription)
        {
            _activityDescription = activityDescription;
        }

        public string Description => _activityDescription.Description;
        public ActivityGroupEnum Group => _activityDescription.Group;
        public MelraLin.DomainModel.Core.ActivityEnum Activity => _activityDescription.Activity;
        public ActivityDescription ActivityDescription => _activityDescription;
        /// <summary>
        /// Each flag property tests a single bit of the description's feature set, so one
        /// description can be sport-related, assessment-related, listable and core at once.
        /// </summary>
        public bool SportRelatedActivity => _activityDescription.Features.HasFlag(ActivityFeatureEnum.Sport);
        public bool AssessmentRelated => _activityDescription.Features.HasFlag(ActivityFeatureEnum.Assessment);
        public bool IsListable => _activityDescription.Features.HasFlag(ActivityFeatureEnum.Listable);
        public bool IsCore => _activityDescription.Features.HasFlag(ActivityFeatureEnum.Core);

        /// <summary>
        /// Static object.Equals first handles null and same-reference cases, then calls the
        /// override below.
        /// </summary>
        public static bool operator ==(ActivityDescriptionVM left, ActivityDescriptionVM right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ActivityDescriptionVM left, ActivityDescriptionVM right)
        {
            return !Equals(left, right);
        }

        public bool Equals(IActivityDescriptionVM other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Comparison goes through the wrapped descriptions, so separate wrapper instances can
            // be equal.
            return Equals(ActivityDescription, other.ActivityDescription);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact-type check means this overload rejects other implementations of the
            // interface, even though the typed overload would accept them.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            // Casting to the interface picks the typed overload rather than recursing into this
            // one.
            return Equals((IActivityDescriptionVM)(ActivityDescriptionVM) obj);
        }

        public override int GetHashCode()
        {
            // A null description hashes to zero.
            return (_activityDescription != null ? _activityDescription.GetHashCode() : 0);
        }
    }
}
