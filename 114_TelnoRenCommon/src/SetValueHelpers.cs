/*
 * Stores a new value into a caller's field by reference and reports whether it differed. Most
 * overloads also run a callback, but only when the value changed. The field is written before the
 * callback runs, so the callback sees the updated value.
 */
using System;

namespace TelnoRen.Common
{
    public class SetValueHelpers
    {
	    public static bool SetValue(ref bool field, ref bool val)
	    {
		    bool hasChanged = field != val;
		    field = val;
		    return hasChanged;
	    }

	    public static bool SetValue(ref bool field, ref bool val, Action toRunIfChanged)
	    {
		    bool hasChanged = field != val;
		    field = val;
		    // A null toRunIfChanged is only invoked, and so only throws, when the value actually
		    // changed.
		    if (hasChanged)
			    toRunIfChanged();
		    return hasChanged;
	    }

	    public static bool SetValue(ref int field, ref int val, Action toRunIfChanged)
	    {
		    bool hasChanged = field != val;
		    field = val;
		    if (hasChanged)
			    toRunIfChanged();
		    return hasChanged;
	    }


	    public static bool SetValue(ref float field, ref float val, Action toRunIfChanged)
	    {
		    // For floating point, storing NaN over NaN still counts as a change, because NaN !=
		    // NaN is true.
		    bool hasChanged = field != val;
		    field = val;
		    if (hasChanged)
			    toRunIfChanged();
		    return hasChanged;
	    }

	    public static bool SetValue(ref double field, ref double val, Action toRunIfChanged)
	    {
		    bool hasChanged = field != val;
		    field = val;
		    if (hasChanged)
			    toRunIfChanged();
		    return hasChanged;
	    }
    }
}
