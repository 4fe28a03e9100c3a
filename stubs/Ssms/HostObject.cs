// Stand-in for the SSMS host objects that the add-in is handed (DTE2, AddIn and what they answer); it is not SSMS.
// Each is a RealProxy over the interface: DTE2.Version answers the version it was given, AddIn.ProgID "SqlSmash",
// AddIn.DTE the one DTE2 object, interface-typed members another such object; every call is written to the log.
namespace Ssms
{
  using System;
  using System.IO;
  using System.Reflection;
  using System.Runtime.Remoting;
  using System.Runtime.Remoting.Messaging;
  using System.Runtime.Remoting.Proxies;

  using EnvDTE80;

  public class HostObject : RealProxy, IRemotingTypeInfo
  {
    #region Fields

    private readonly Type _mType;
    private readonly string _mVersion;
    private readonly TextWriter _mLog;
    private readonly HostObject _mDte;

    #endregion

    /// <summary>
    /// The host's DTE2; <see cref="Create{T}"/> makes the other host objects beside it.
    /// </summary>
    public HostObject(string version, TextWriter log)
      : this(typeof(DTE2), version, log, null)
    {
    }

    private HostObject(Type type, string version, TextWriter log, HostObject dte)
      : base(type)
    {
      _mType = type;
      _mVersion = version;
      _mLog = log;
      _mDte = dte ?? this;
    }

    #region Publics

    public string TypeName { get; set; }

    public bool CanCastTo(Type fromType, object o) => fromType.IsInterface;

    public T Create<T>() => (T)Create(typeof(T));

    public override IMessage Invoke(IMessage msg)
    {
      var call = (IMethodCallMessage)msg;
      _mLog.WriteLine("host: {0}.{1}({2})", _mType.Name, call.MethodName, string.Join(", ", call.InArgs));
      return new ReturnMessage(Answer(call), null, 0, call.LogicalCallContext, call);
    }

    #endregion
    #region Privates

    private object Create(Type type) => new HostObject(type, _mVersion, _mLog, _mDte).GetTransparentProxy();

    private object Answer(IMethodCallMessage call)
    {
      switch (call.MethodName)
      {
        case "get_Version":
          return _mVersion;
        case "get_ProgID":
          return "SqlSmash";
        case "get_DTE":
          return _mDte.GetTransparentProxy();
      }

      Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
      if (returnType.IsInterface)
      {
        return Create(returnType);
      }

      return returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
    }

    #endregion
  }
}
