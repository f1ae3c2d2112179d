// Stand-in for TypeReferences (ClassTypeReference): a serializable reference to a class, kept as its
// assembly-qualified name, and the attributes that limit which classes the editor offers for it.
using System;
using System.Reflection;

namespace TypeReferences
{
    [Serializable]
    public sealed class ClassTypeReference
    {
        private string _classRef;

        private Type _type;

        public ClassTypeReference()
        {
        }

        public static string GetClassRef(Type type)
        {
            return type != null ? type.FullName + ", " + type.Assembly.GetName().Name : "";
        }

        // The class referred to; null when none, or when the name no longer names a class.
        public Type Type
        {
            get
            {
                if (_type == null && !string.IsNullOrEmpty(_classRef))
                {
                    _type = Type.GetType(_classRef);
                }
                return _type;
            }
            set
            {
                if (value != null && !value.IsClass)
                {
                    throw new ArgumentException(string.Format("'{0}' is not a class type.", value.FullName), "value");
                }
                _type = value;
                _classRef = GetClassRef(value);
            }
        }

        public override string ToString()
        {
            return Type != null ? Type.FullName : "(None)";
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public abstract class ClassTypeConstraintAttribute : Attribute
    {
    }

    // Only classes deriving from BaseType.
    public sealed class ClassExtendsAttribute : ClassTypeConstraintAttribute
    {
        public Type BaseType { get; private set; }

        public ClassExtendsAttribute()
        {
        }

        public ClassExtendsAttribute(Type baseType)
        {
            BaseType = baseType;
        }
    }
}
