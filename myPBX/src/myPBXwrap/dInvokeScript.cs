/*
 * Declares a delegate type for callbacks taking a method name string, an object argument array and
 * a boolean flag.
 */
namespace myPBXwrap
{
    public delegate void dInvokeScript(string method,object[] args,bool show);
}
