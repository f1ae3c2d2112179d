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

        public ClassTypeReference(string assemblyQualifiedClassName)
        {
            Type = !string.IsNullOrEmpty(assemblyQualifiedClassName) ? Type.GetType(assemblyQualifiedClassName) : null;
        }

        public ClassTypeReference(Type type)
        {
            Type = type;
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

        public static implicit operator string(ClassTypeReference typeReference)
        {
            return typeReference._classRef;
        }

        public static implicit operator Type(ClassTypeReference typeReference)
        {
            return typeReference.Type;
        }

        public static implicit operator ClassTypeReference(Type type)
        {
            return new ClassTypeReference(type);
        }

        public override string ToString()
        {
            return Type != null ? Type.FullName : "(None)";
        }
    }

    public enum ClassGrouping
    {
        None,
        ByNamespace,
        ByNamespaceFlat,
        ByAddComponentMenu,
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public abstract class ClassTypeConstraintAttribute : Attribute
    {
        public ClassGrouping Grouping = ClassGrouping.ByNamespaceFlat;
        public bool AllowAbstract;

        public virtual bool IsConstraintSatisfied(Type type)
        {
            return AllowAbstract || !type.IsAbstract;
        }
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

        public override bool IsConstraintSatisfied(Type type)
        {
            return base.IsConstraintSatisfied(type) && (BaseType == null || (BaseType.IsAssignableFrom(type) && type != BaseType));
        }
    }

    // Only classes implementing InterfaceType.
    public sealed class ClassImplementsAttribute : ClassTypeConstraintAttribute
    {
        public Type InterfaceType { get; private set; }

        public ClassImplementsAttribute()
        {
        }

        public ClassImplementsAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }

        public override bool IsConstraintSatisfied(Type type)
        {
            return base.IsConstraintSatisfied(type) && (InterfaceType == null || InterfaceType.IsAssignableFrom(type));
        }
    }
}
