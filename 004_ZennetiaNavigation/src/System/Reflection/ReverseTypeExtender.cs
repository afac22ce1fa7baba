using System;

namespace System.Reflection {
    /// <summary>
    /// Each method returns the Type property of the same name, allowing method-call syntax such as
    /// type.IsClass(). A null type throws NullReferenceException, since these are plain property
    /// reads.
    /// </summary>
    public static class ReverseTypeExtender{
        public static bool IsClass(this Type type){
            return type.IsClass;
        }

        public static bool IsAbstract(this Type type){
            return type.IsAbstract;
        }

        public static bool IsInterface(this Type type){
            return type.IsInterface;
        }

        public static bool IsPrimitive(this Type type){
            return type.IsPrimitive;
        }

        public static bool IsValueType(this Type type){
            return type.IsValueType;
        }

        public static bool IsGenericType(this Type type){
            return type.IsGenericType;
        }

        public static bool IsGenericParameter(this Type type){
            return type.IsGenericParameter;
        }

        public static bool IsGenericTypeDefinition(this Type type){
            return type.IsGenericTypeDefinition;
        }

        public static Type BaseType(this Type type){
            return type.BaseType;
        }

        public static System.Reflection.Assembly Assembly(this Type type){
            return type.Assembly;
        }
    }
}
