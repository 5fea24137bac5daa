/*
 * Pairs an item with editable display text for list binding. Equality and hashing depend only on
 * the item, so two wrappers with different text compare equal.
 */
using System;

using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces;

public sealed class TextItemVM<T> : ReactiveObject, IEquatable<TextItemVM<T>>
    {
        public TextItemVM(T item, string? displayText) 
        {
            this.Item = item;
            this._displayText = displayText;
        }

        public T Item { get; }

        private string? _displayText;
        public string? DisplayText
        {
            get { return _displayText; }
            set { this.RaiseAndSetIfChanged(ref _displayText, value); }
        }

        #region IEquatable
        public bool Equals(TextItemVM<T>? other)
        {
            if (other is null)
                return false;

            // object.Equals compares the two Items and treats two null Items as equal.
            return object.Equals(this.Item, other.Item);
        }

        #endregion

        #region System.Object overrides

        /// <summary>
        /// Returns DisplayText, which can be null, so the shown text follows the current value.
        /// </summary>
        public override string? ToString()
        {
            return this.DisplayText;
        }

        public override bool Equals(object? obj)
        {
            return this.Equals(obj as TextItemVM<T>);
        }

        /// <summary>
        /// Hashes only Item so hash-based lookups agree with the item-only equality.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Item.GetHashCode();
        }

        #endregion

    }
