/*
 * Fixed-size value types that hold either four ints or four, eight or sixteen byte pointers as
 * separately named fields, so each struct has inline storage of a known size. Each type has an
 * indexer that maps a zero-based index to the matching field through a switch, and throws
 * ArgumentOutOfRangeException for any other index. Length returns a constant equal to the field
 * count. The types share no state, and no call order is needed. Reading or writing one struct
 * never touches another.
 */
using System;

namespace TelnoRen.Video.FFmpeg.Interop
{
    /// <summary>
    /// The outer class has no members of its own and only groups the nested structs, which callers
    /// name as interophelpers.IntArray4 and so on.
    /// </summary>
    public class interophelpers
    {
        //define structs to passed to pinvoke so the array's are fixed size and not marshaled
        public struct IntArray4
        {
            /// <summary>
            /// Four int fields take the place of an int[4], with val1 as element 0. C# structs
            /// default to sequential layout, so the fields sit in memory in the order they are
            /// declared.
            /// </summary>
            public int val1;
            public int val2;
            public int val3;
            public int val4;
            /// <summary>
            /// Uses the index to pick a field: this[2] reads val3. Any index outside 0..3,
            /// including negative values, throws instead of reading past the struct.
            /// </summary>
            public int this[int idx]
            {
                get
                {
                    switch (idx)
                    {
                        case 0: return val1;
                        case 1: return val2;
                        case 2: return val3;
                        case 3: return val4;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
                // The write goes into this struct value. Because the struct is a value type,
                // setting an element on a copy, such as one returned from a property, leaves the
                // original unchanged.
                set
                {
                    switch (idx)
                    {
                        case 0: val1 = value; break;
                        case 1: val2 = value; break;
                        case 2: val3 = value; break;
                        case 3: val4 = value; break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
            }

            /// <summary>
            /// A constant that is one more than the highest valid index, so a loop written as i
            /// &lt; Length stays in range.
            /// </summary>
            public int Length { get { return 4; } }
        }

        /// <summary>
        /// Four byte pointers take the place of a byte*[4]. The fields are unsafe, so any code that
        /// uses them needs an unsafe context, and the project must allow unsafe code.
        /// </summary>
        public struct BytePtrArray4
        {
            public unsafe byte* ptr1;
            public unsafe byte* ptr2;
            public unsafe byte* ptr3;
            public unsafe byte* ptr4;
            /// <summary>
            /// Uses the same switch mapping as IntArray4: this[1] returns ptr2, and indexes outside
            /// 0..3 throw. Only the pointer values are stored, and this struct does not allocate or
            /// free the memory they point to.
            /// </summary>
            public unsafe byte* this[int idx]
            {
                get
                {
                    switch (idx)
                    {
                        case 0: return ptr1;
                        case 1: return ptr2;
                        case 2: return ptr3;
                        case 3: return ptr4;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
                set
                {
                    switch (idx)
                    {
                        case 0: ptr1 = value; break;
                        case 1: ptr2 = value; break;
                        case 2: ptr3 = value; break;
                        case 3: ptr4 = value; break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
            }

            public int Length { get { return 4; } }
        }

        /// <summary>
        /// The eight-pointer variant accepts indexes 0..7, so this[7] is ptr8 and this[8] throws.
        /// </summary>
        public struct BytePtrArray8
        {
            public unsafe byte* ptr1;
            public unsafe byte* ptr2;
            public unsafe byte* ptr3;
            public unsafe byte* ptr4;
            public unsafe byte* ptr5;
            public unsafe byte* ptr6;
            public unsafe byte* ptr7;
            public unsafe byte* ptr8;
            public unsafe byte* this[int idx]
            {
                get
                {
                    switch (idx)
                    {
                        case 0: return ptr1;
                        case 1: return ptr2;
                        case 2: return ptr3;
                        case 3: return ptr4;
                        case 4: return ptr5;
                        case 5: return ptr6;
                        case 6: return ptr7;
                        case 7: return ptr8;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
                set
                {
                    switch (idx)
                    {
                        case 0: ptr1 = value; break;
                        case 1: ptr2 = value; break;
                        case 2: ptr3 = value; break;
                        case 3: ptr4 = value; break;
                        case 4: ptr5 = value; break;
                        case 5: ptr6 = value; break;
                        case 6: ptr7 = value; break;
                        case 7: ptr8 = value; break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
            }

            public int Length { get { return 8; } }
        }

        /// <summary>
        /// The sixteen-pointer variant maps each index to the field numbered one higher; for
        /// example, this[15] is ptr16.
        /// </summary>
        public struct BytePtrArray16
        {
            public unsafe byte* ptr1;
            public unsafe byte* ptr2;
            public unsafe byte* ptr3;
            public unsafe byte* ptr4;
            public unsafe byte* ptr5;
            public unsafe byte* ptr6;
            public unsafe byte* ptr7;
            public unsafe byte* ptr8;
            public unsafe byte* ptr9;
            public unsafe byte* ptr10;
            public unsafe byte* ptr11;
            public unsafe byte* ptr12;
            public unsafe byte* ptr13;
            public unsafe byte* ptr14;
            public unsafe byte* ptr15;
            public unsafe byte* ptr16;
            public unsafe byte* this[int idx]
            {
                get
                {
                    switch (idx)
                    {
                        case 0: return ptr1;
                        case 1: return ptr2;
                        case 2: return ptr3;
                        case 3: return ptr4;
                        case 4: return ptr5;
                        case 5: return ptr6;
                        case 6: return ptr7;
                        case 7: return ptr8;
                        case 8: return ptr9;
                        case 9: return ptr10;
                        case 10: return ptr11;
                        case 11: return ptr12;
                        case 12: return ptr13;
                        case 13: return ptr14;
                        case 14: return ptr15;
                        case 15: return ptr16;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
                // Writes a pointer into the matching field. Indexes outside 0..15 throw before any
                // field changes.
                set
                {
                    switch (idx)
                    {
                        case 0: ptr1 = value; break;
                        case 1: ptr2 = value; break;
                        case 2: ptr3 = value; break;
                        case 3: ptr4 = value; break;
                        case 4: ptr5 = value; break;
                        case 5: ptr6 = value; break;
                        case 6: ptr7 = value; break;
                        case 7: ptr8 = value; break;
                        case 8: ptr9 = value; break;
                        case 9: ptr10 = value; break;
                        case 10: ptr11 = value; break;
                        case 11: ptr12 = value; break;
                        case 12: ptr13 = value; break;
                        case 13: ptr14 = value; break;
                        case 14: ptr15 = value; break;
                        case 15: ptr16 = value; break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
            }

            /// <summary>
            /// Reports 16, so code that walks every entry with i &lt; Length visits ptr1 through
            /// ptr16.
            /// </summary>
            public int Length { get { return 16; } }
        }


    }
}
