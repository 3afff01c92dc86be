/*
 * Attribute that accepts a type argument but stores nothing and has no behavior.
 */
using System;

namespace Daldevel.Wayk.Net
{
    internal class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type type) { } }
}
