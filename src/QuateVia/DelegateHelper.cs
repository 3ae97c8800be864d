using System;

namespace QuateVia
{
    public static class DelegateHelper
    {
        /// <summary>
        /// Adds the listener to the event's delegate unless it is already registered, so a listener is called once.
        /// </summary>
        public static Delegate RegisterEvent(Delegate existing, Delegate listener)
        {
            // Delegate equality means the same method on the same target, so that counts as
            // already registered.
            if (existing != null && Array.IndexOf(existing.GetInvocationList(), listener) >= 0)
                return existing;

            // Combine with a null existing delegate returns the listener itself.
            return Delegate.Combine(existing, listener);
        }
    }
}
