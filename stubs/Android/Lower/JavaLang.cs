// Stands in for Java.Lang.Object (Android's Java bridge): the base of the entities and of the
// objects the app hands to the platform. Here it is a plain .NET object.
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        public Object()
        {
        }

        public void Dispose()
        {
        }
    }
}
