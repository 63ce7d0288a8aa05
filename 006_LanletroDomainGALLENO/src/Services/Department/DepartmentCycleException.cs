/*
 * Signals that a save was rejected because parent-department links form a loop.
 */
namespace Lanletro.Domain.GALLENO.Services.Department;

/// <summary>保存時の循環検査に掛かった。</summary>
public class DepartmentCycleException : Exception
{
    public DepartmentCycleException() : base("親部門の指定が循環しています。") { }
    public DepartmentCycleException(string message) : base(message) { }
}
