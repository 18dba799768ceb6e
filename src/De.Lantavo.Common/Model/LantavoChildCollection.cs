using System;
using System.Collections.ObjectModel;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    ///     A list of children that keeps each child's parent link: inserting or setting a child sets its parent
    ///     and takes it out of the list of the parent that held it before; removing or clearing unsets it.
    /// </summary>
    public class LantavoChildCollection<TParent, TChild> : Collection<TChild>
        where TParent : class
    {
        private readonly TParent _parent;
        private readonly Func<TChild, TParent> _getParent;
        private readonly Action<TChild, TParent> _setParent;
        private readonly Func<TParent, Collection<TChild>> _childrenOf;

        public LantavoChildCollection(TParent parent, Func<TChild, TParent> getParent, Action<TChild, TParent> setParent, Func<TParent, Collection<TChild>> childrenOf)
        {
            _parent = parent;
            _getParent = getParent;
            _setParent = setParent;
            _childrenOf = childrenOf;
        }

        protected override void InsertItem(int index, TChild item)
        {
            TakeOver(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, TChild item)
        {
            // The old child is unlinked before TakeOver, so setting the same child again leaves it
            // linked here.
            _setParent(this[index], null);
            TakeOver(item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            _setParent(this[index], null);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (TChild child in this)
            {
                _setParent(child, null);
            }

            base.ClearItems();
        }

        private void TakeOver(TChild item)
        {
            TParent formerParent = _getParent(item);
            // A child already held by this parent stays in this list; only another parent's list
            // loses it.
            if (formerParent != null && formerParent != _parent)
            {
                // It is removed from the old list first, so any unlinking done there happens
                // before this parent is set below.
                _childrenOf(formerParent).Remove(item);
            }

            _setParent(item, _parent);
        }
    }
}
