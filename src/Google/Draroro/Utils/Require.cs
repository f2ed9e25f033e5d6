using System;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// Argument checks that hand the checked value back, so they fit in assignments.
    /// </summary>
    public static class Require
    {
        public static T NotNull<T>(this T value, string? name = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            return value;
        }
    }
}
