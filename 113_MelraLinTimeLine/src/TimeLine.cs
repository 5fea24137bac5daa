/*
 * Holds one timeline's name, duration, start and end trims and resolution, guarding them behind a
 * reader-writer lock. Setters validate the value and reject the change with
 * TimeLineFrozenException when IsFrozen is set. They store the value under the write lock and
 * raise DurationChanged or ResolutionChanged only after the lock is released.
 */
using System;
using System.Threading;
using MelraLin.Utils.Extensions;

namespace MelraLin.TimeLine;

public sealed class TimeLine : ITimeLine
{
    #region Dependencies

    /// <summary>
    /// The recursive policy lets a thread that already holds this lock take it again, such as
    /// reading Duration while holding the write lock.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    #endregion


    #region Ctor

    public TimeLine(string name = "")
    {
        Name = name;
    }

    #endregion

    #region ITimeLine

    #region Name

    public string Name { get; private set; }

    #endregion


    #region Duration

    private TimeSpan _duration;

    public TimeSpan Duration
    {
        get
        {
            using var lh = _lock.ReadLock();
            return _duration;
        }
        set
        {
            // Checked before locking; zero is accepted.
            if (value < TimeSpan.Zero)
                throw new ArgumentException("Duration time must be positive");

            using (var lh = _lock.WriteLock())
            {
                if (IsFrozen)
                    throw new TimeLineFrozenException(this);

                _duration = value;
            }

            // Raised outside the lock so handlers can read the timeline without waiting on it. It
            // fires even when the value did not change.
            DurationChanged?.Invoke(this, value);
        }
    }

    #endregion


    #region TrimStart

    private TimeSpan _trimStartAmount;

    public TimeSpan TrimStartAmount
    {
        get
        {
            using var lh = _lock.ReadLock();
            return _trimStartAmount;
        }
        set
        {
            if (value < TimeSpan.Zero)
                throw new ArgumentException("Trimming time must be positive");

            using (var lh = _lock.WriteLock())
            {
                if (IsFrozen)
                    throw new TimeLineFrozenException(this);

                // Only a changed value is checked against the total. With duration 10 s and end
                // trim 3 s, a start trim of 7 s passes (exactly 10 s) while 8 s throws.
                if (_trimStartAmount != value)
                {
                    if (value + _trimEndAmount > _duration)
                        throw new ArgumentException("Total trimming can not exceed actualduration");

                    _trimStartAmount = value;
                }
            }

            // Reports the untrimmed Duration, read again under a read lock, and fires even when
            // the trim was unchanged.
            DurationChanged?.Invoke(this, Duration);
        }
    }

    #endregion


    #region TrimEnd

    private TimeSpan _trimEndAmount;

    public TimeSpan TrimEndAmount
    {
        get
        {
            using var lh = _lock.ReadLock();
            return _trimEndAmount;
        }
        set
        {
            if (value < TimeSpan.Zero)
                throw new ArgumentException("Trimming time must be positive");

            using (var lh = _lock.WriteLock())
            {
                if (IsFrozen)
                    throw new TimeLineFrozenException(this);

                if (_trimEndAmount != value)
                {
                    // Mirrors the start-trim rule, with the roles of the two trims swapped.
                    if (value + _trimStartAmount > _duration)
                        throw new ArgumentException("Total trimming can not exceed actualduration");

                    _trimEndAmount = value;
                }
            }

            DurationChanged?.Invoke(this, Duration);
        }
    }

    #endregion


    #region Resolution

    private TimeSpan _resolution;

    public TimeSpan Resolution
    {
        get => _resolution;
        set
        {
            using (var lh = _lock.WriteLock())
            {
                if (IsFrozen)
                    throw new TimeLineFrozenException(this);

                _resolution = value;
            }

            ResolutionChanged?.Invoke(this, value);
        }
    }

    public event Action<ITimeLine, TimeSpan> ResolutionChanged;

    #endregion


    #region IsFrozen

    public bool IsFrozen { get; private set; }

    #endregion


    public event Action<ITimeLine, TimeSpan> DurationChanged;

    #region Utilities

    /// <summary>
    /// Name, empty unless given to the constructor.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }

    #endregion

    #endregion
}
