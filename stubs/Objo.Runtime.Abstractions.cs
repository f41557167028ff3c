// Stand-in for the Objo scripting host's plug-in SDK, which no package registry serves: only the
// members the plug-in calls, and ObjoHost, a small host that records what a plug-in registers and
// invokes its members by type name and script signature.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Objo.Runtime.Abstractions;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum)]
public sealed class ObjoExportAttribute : Attribute
{
}

public enum ObjoAsyncConcurrency
{
    Parallel,
}

public sealed record ObjoEnumValue(string Name, long Value, string Description);

/// <summary>A script colour; an alpha of 255 is opaque.</summary>
public readonly record struct ObjoColour(byte Alpha, byte Red, byte Green, byte Blue);

public interface IPackageRegistrar
{
    void ExportEnum(string name, string description, params ObjoEnumValue[] values);
    void ExportType(string name, string description);
    void RegisterMethod(string typeName, string name, string signature, Action<ObjoInvocation> handler);
    void RegisterSharedMethod(string typeName, string name, string signature, Action<ObjoInvocation> handler);
    void RegisterPropertyGetter(string typeName, string name, string signature, bool isShared, Action<ObjoInvocation> handler);
    void RegisterAsyncMethod(string typeName, string name, string signature, ObjoAsyncConcurrency concurrency, Action<ObjoInvocation> handler);
}

/// <summary>
/// One call of a registered member: the arguments by index (an instance member's instance at 0)
/// and the result the handler sets.
/// </summary>
public sealed class ObjoInvocation(object?[] arguments)
{
    public object? Result { get; private set; }
    internal Task? Pending { get; private set; }

    public object? GetInstance(int index) => arguments[index];
    public string GetString(int index) => (string)arguments[index]!;
    public long GetInteger(int index) => Convert.ToInt64(arguments[index]);
    public byte[] GetBuffer(int index) => (byte[])arguments[index]!;
    public ObjoColour GetColour(int index) => (ObjoColour)arguments[index]!;

    public void SetInstanceResult(object? value) => Result = value;
    public void SetColourResult(ObjoColour value) => Result = value;
    public void SetStringResult(string value) => Result = value;
    public void SetIntegerResult(long value) => Result = value;
    public void SetNothingResult() => Result = null;

    public void DisposeInstance() => (arguments[0] as IDisposable)?.Dispose();

    public void BeginAsync<T>(Func<CancellationToken, Task<T>> start, Action<T> complete)
        => Pending = Task.Run(async () => complete(await start(CancellationToken.None)));

    public void BeginAsync(Func<CancellationToken, Task> start, Action complete)
        => Pending = Task.Run(async () => { await start(CancellationToken.None); complete(); });
}

public sealed class ObjoHost : IPackageRegistrar
{
    public Dictionary<string, ObjoEnumValue[]> Enums { get; } = new();
    public Dictionary<string, string> Types { get; } = new();
    public Dictionary<(string TypeName, string Signature), Action<ObjoInvocation>> Members { get; } = new();

    public void ExportEnum(string name, string description, params ObjoEnumValue[] values) => Enums[name] = values;
    public void ExportType(string name, string description) => Types[name] = description;
    public void RegisterMethod(string typeName, string name, string signature, Action<ObjoInvocation> handler) => Members[(typeName, signature)] = handler;
    public void RegisterSharedMethod(string typeName, string name, string signature, Action<ObjoInvocation> handler) => Members[(typeName, signature)] = handler;
    public void RegisterPropertyGetter(string typeName, string name, string signature, bool isShared, Action<ObjoInvocation> handler) => Members[(typeName, signature)] = handler;
    public void RegisterAsyncMethod(string typeName, string name, string signature, ObjoAsyncConcurrency concurrency, Action<ObjoInvocation> handler) => Members[(typeName, signature)] = handler;

    /// <summary>
    /// Calls a member as a script would, waits for an async member's completion callback and
    /// returns the result; a handler's exception reaches the caller.
    /// </summary>
    public object? Invoke(string typeName, string signature, params object?[] arguments)
    {
        var invocation = new ObjoInvocation(arguments);
        Members[(typeName, signature)](invocation);
        invocation.Pending?.GetAwaiter().GetResult();
        return invocation.Result;
    }
}
