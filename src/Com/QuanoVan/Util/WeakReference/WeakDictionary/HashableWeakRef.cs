using System;

namespace Com.QuanoVan.Util.WeakReference.WeakDictionary
{
    /// <summary>
    /// This class is based upon the broadly known WeakReference class. Presently, this .NET class only supports 
    /// comparision against object reference base. Of course the referenced class type can overwrite the Equals 
    /// implementation, but this only helps as soon as somebody has a reference to the actual dictionary key (so
    /// with a reference of the target another dictionary could use that reference to access itself in the 
    /// WeakDictionary what is quite a scheme breaker).
    /// So what to do, if you want to have two different references to the same target? 
    /// In that cirumstance two WeakRefereneces with different reference base can't behave identical (like it's 
    /// expected from the Dictionary semantic).
    /// The solution is to implement a new kind of referene wrapper that allows hash code and target existance 
    /// resolution in one step.
    /// </summary>
    internal class HashableWeakRef<T> : IDisposable, IEquatable<HashableWeakRef<T>> where T : class
    {
        private System.WeakReference _weakReference;
        /// <summary>
        /// Taken once from the target, so the hash stays the same after the target is collected and
        /// the key can still be found and removed.
        /// </summary>
        private int _hashcode;

        public HashableWeakRef(T aTarget)
        {
            // Null targets are rejected, because a null key has no hash to store.
            if (aTarget != null)
            {
                _weakReference = new System.WeakReference(aTarget);
                _hashcode = aTarget.GetHashCode();
            }
            else
            {
                throw new InvalidOperationException("Can't create HashableWeakRef out of a null reference!");
            }
        }

        /// <summary>
        /// Returns null once the target has been collected, so callers must check it.
        /// </summary>
        public T Target
        {
            get { return (T)_weakReference.Target; }
        }

        public override int GetHashCode()
        {
            return _hashcode;
        }

        public override bool Equals(object aObj)
        {
            if (_weakReference != null)
            {
                HashableWeakRef<T> other = aObj as HashableWeakRef<T>;
                if (!ReferenceEquals(other, null))
                {
                    return Equals(other);
                }
                T target = this.Target;
                return target != null && target.Equals(aObj);
            }

            return false;
        }

        #region IEquatable<T> Members
        public bool Equals(HashableWeakRef<T> aObj)
        {
            if (_weakReference != null && !ReferenceEquals(aObj, null))
            {
                if (ReferenceEquals(this, aObj))
                {
                    return true;
                }
                T target = this.Target;
                return target != null && target.Equals(aObj.Target);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// False once the target is collected. The Equals(null) check also counts a target whose
        /// Equals reports it equal to null as dead.
        /// </summary>
        public bool IsAlive
        {
            get { return _weakReference != null && _weakReference.IsAlive && !_weakReference.Target.Equals(null); }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposing this reference also disposes a still-reachable target that implements
        /// IDisposable.
        /// </summary>
        public void Dispose()
        {
            object target = _weakReference != null ? _weakReference.Target : null;
            if (target != null && !target.Equals(null))
            {
                if (target is IDisposable)
                {
                    ((IDisposable)target).Dispose();
                }
            }
        }

        #endregion

        #region comparison convinience operators
        /// <summary>
        /// Two null references are equal; otherwise this defers to Equals.
        /// </summary>
        public static bool operator ==(HashableWeakRef<T> aFirstRef, HashableWeakRef<T> aSecondRef)
        {
            if (ReferenceEquals(aFirstRef, null))
            {
                return ReferenceEquals(aSecondRef, null);
            }
            return aFirstRef.Equals(aSecondRef);
        }

        public static bool operator !=(HashableWeakRef<T> aFirstRef, HashableWeakRef<T> aSecondRef)
        {
            return !(aFirstRef == aSecondRef);
        }
        #endregion comparison convinience operators
    }
}
