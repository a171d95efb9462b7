/*
 * Implements ICustomAttributeProvider as a provider with no attributes: both lookups return a new
 * empty array, and IsDefined always reports false.
 */
using System;
using System.Reflection;

namespace Win32Player.Common
{
  public class EmptyCustomAttributeProvider : ICustomAttributeProvider
  {
        public object[] GetCustomAttributes(bool inherit)
        {
            return new object[0];
        }

        public object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return new object[0];
        }

        public bool IsDefined(Type attributeType, bool inherit)
        {
            return false;
        }
    }

}
