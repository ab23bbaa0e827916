/*
 * Checks ServiceLocator: registrations, FinalizeServices creating the auto-load services, and
 * [Dependent] field injection, including cycles and private fields in a base class. Also checks
 * that each interface yields a single instance and that services are rebuilt on EngineLoop.Reset.
 */
using System;
using UnityEngine;
using Xunit;

public interface ITestAlpha { }
public interface ITestBeta { }

/// <summary>
/// AutoLoad makes FinalizeServices create this service without anyone resolving it; Start records
/// whether injection happened before Start ran.
/// </summary>
[Service(AutoLoad = true)]
public class TestAlpha : MonoBehaviour, ITestAlpha
{
    [Dependent] private ITestBeta _beta;
    public ITestBeta Beta => _beta;
    public bool StartedWithBeta;
    void Start() => StartedWithBeta = _beta != null;
}

/// <summary>
/// The dependent field is a private field in a base class, and it is still filled for TestBeta.
/// </summary>
public class TestBetaBase : MonoBehaviour
{
    [Dependent] private ITestAlpha _alpha;
    public ITestAlpha Alpha => _alpha;
}

public class TestBeta : TestBetaBase, ITestBeta { }

public class ServiceLocatorTests
{
    [Fact]
    public void AutoLoadsInjectsCyclesAndReturnsTheSameInstance()
    {
        EngineLoop.Reset();
        ServiceLocator.Register<ITestAlpha, TestAlpha>();
        ServiceLocator.Register<ITestBeta, TestBeta>();
        ServiceLocator.FinalizeServices();

        var alpha = UnityEngine.Object.FindObjectOfType<TestAlpha>();
        Assert.NotNull(alpha);
        Assert.Same(alpha, ServiceLocator.Resolve<ITestAlpha>());
        var beta = (TestBeta)ServiceLocator.Resolve<ITestBeta>();
        Assert.Same(beta, alpha.Beta);
        Assert.Same(alpha, beta.Alpha);
        EngineLoop.Frame();
        Assert.True(alpha.StartedWithBeta);
    }

    [Fact]
    public void EngineResetRecreatesServicesAndUnknownTypesThrow()
    {
        EngineLoop.Reset();
        ServiceLocator.Register<ITestAlpha, TestAlpha>();
        ServiceLocator.Register<ITestBeta, TestBeta>();
        ServiceLocator.FinalizeServices();
        var before = ServiceLocator.Resolve<ITestAlpha>();
        EngineLoop.Reset();
        // Registrations outlive the reset: the interface resolves again, to a new instance.
        var after = (TestAlpha)ServiceLocator.Resolve<ITestAlpha>();
        Assert.NotSame(before, after);
        // Unity's overloaded != treats destroyed objects as null, so this checks that the new
        // instance is alive.
        Assert.True(after != null);
        // An unregistered interface throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => ServiceLocator.Resolve<IDisposable>());
    }
}
