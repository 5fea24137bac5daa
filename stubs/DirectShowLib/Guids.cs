// Stand-in for DirectShowLib (COM interop for DirectShow): the media type, subtype and category GUIDs
// the code names (uuids.h / ksuuids.h of the Windows SDK). Subtypes made from a FourCC are
// {FourCC}-0000-0010-8000-00AA00389B71.
using System;

namespace DirectShowLib
{
    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00aa00389b71");
        public static readonly Guid Stream = new Guid("e436eb83-524f-11ce-9f53-0020af0ba770");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB1 = new Guid("e436eb78-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB4 = new Guid("e436eb79-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB8 = new Guid("e436eb7a-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB565 = new Guid("e436eb7b-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB555 = new Guid("e436eb7c-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB32 = new Guid("e436eb7e-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid ARGB32 = new Guid("773c9ac0-3274-11d0-b724-00aa006c1a01");
        public static readonly Guid YUY2 = FourCC('Y', 'U', 'Y', '2');
        public static readonly Guid YUYV = FourCC('Y', 'U', 'Y', 'V');
        public static readonly Guid YVYU = FourCC('Y', 'V', 'Y', 'U');
        public static readonly Guid UYVY = FourCC('U', 'Y', 'V', 'Y');
        public static readonly Guid I420 = FourCC('I', '4', '2', '0');
        public static readonly Guid IYUV = FourCC('I', 'Y', 'U', 'V');
        public static readonly Guid IMC1 = FourCC('I', 'M', 'C', '1');
        public static readonly Guid IMC2 = FourCC('I', 'M', 'C', '2');
        public static readonly Guid IMC3 = FourCC('I', 'M', 'C', '3');
        public static readonly Guid IMC4 = FourCC('I', 'M', 'C', '4');
        public static readonly Guid Avi = new Guid("e436eb88-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid Asf = new Guid("3db80f90-9412-11d1-aded-0000f8754b99");

        private static Guid FourCC(char c0, char c1, char c2, char c3)
        {
            var code = (uint)c0 | ((uint)c1 << 8) | ((uint)c2 << 16) | ((uint)c3 << 24);
            return new Guid(code, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xaa, 0x00, 0x38, 0x9b, 0x71);
        }
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
        public static readonly Guid AudioInputDevice = new Guid("33d9a762-90c8-11d0-bd43-00a0c911ce86");
        public static readonly Guid VideoCompressorCategory = new Guid("33d9a760-90c8-11d0-bd43-00a0c911ce86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
    }
}
