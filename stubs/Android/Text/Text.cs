// Stand-in for Android.Text, Android.Text.Method and Android.Text.Style (Mono.Android): input types, editable text, spans, key listeners.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        TextVariationPassword = 128,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
        TextFlagMultiLine = 131072,
    }

    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveInclusive = 34,
    }

    public interface ISpannable : Java.Lang.ICharSequence
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    // The text of an EditText as its watchers see it.
    internal sealed class Editable : Java.Lang.Object, IEditable
    {
        /// <summary>
        /// A fixed copy of the text, taken when built; Android's Editable can be changed in place.
        /// </summary>
        readonly string _text;

        internal Editable(string text)
        {
            _text = text ?? string.Empty;
        }

        public int Length()
        {
            return _text.Length;
        }

        public char CharAt(int index)
        {
            return _text[index];
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        readonly string _text;
        internal readonly List<(Java.Lang.Object What, int Start, int End)> Spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableString(string source)
        {
            _text = source ?? string.Empty;
        }

        public int Length()
        {
            return _text.Length;
        }

        public char CharAt(int index)
        {
            return _text[index];
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // Flags are dropped and start and end go unchecked here, where Android throws
            // IndexOutOfBoundsException for a range outside the text.
            Spans.Add((what, start, end));
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class AfterTextChangedEventArgs : Android.Widget.TextView.AfterTextChangedEventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) : base(editable)
        {
        }
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
    }

    public class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        DigitsKeyListener(string accepted)
        {
            Accepted = accepted;
        }

        // stand-in: the characters the field accepts
        public string Accepted { get; private set; }

        public static DigitsKeyListener GetInstance(string accepted)
        {
            return new DigitsKeyListener(accepted);
        }
    }
}

namespace Android.Text.Style
{
    public class ImageSpan : Java.Lang.Object
    {
        public ImageSpan(Android.Content.Context context, Android.Graphics.Bitmap b)
        {
            Bitmap = b;
        }

        // stand-in: the picture shown in the text
        public Android.Graphics.Bitmap Bitmap { get; private set; }
    }
}
