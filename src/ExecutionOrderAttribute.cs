/*
 * Class-only attribute carrying one integer execution order; it is not inherited and may appear at
 * most once per class.
 */
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
sealed class ExecutionOrderAttribute : Attribute
{
    public readonly int ExecutionOrder;

    public ExecutionOrderAttribute(int executionOrder)
    {
        ExecutionOrder = executionOrder;
    }
}
