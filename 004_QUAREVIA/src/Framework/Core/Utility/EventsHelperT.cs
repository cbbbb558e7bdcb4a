using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	///  Facilitates the safe invocation of events.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough()]
	public class EventsHelperT<DelegateT> where DelegateT : class
	{
		/// <summary>
		/// Dynamic delegate created by EventsHelperT ctor.
		/// </summary>
		public readonly DelegateT SafeInvoke;

		/// <summary>
		/// Delegate Error Handler
		/// </summary>
		public delegate void InvocationErrorHandler(DelegateT source, Exception ex);

		/// <summary>
		/// The list is treated as fixed after construction: + and - build a new helper, so
		/// SafeInvoke may walk it without locking.
		/// </summary>
		private readonly List<DelegateT> _invocationList = new List<DelegateT>();
		private readonly InvocationErrorHandler _errorHandler;

		/// <summary>
		/// Creates an instance of <code>EventsHelperT</code> with <code>RouteErrorsToExceptionProcessor</code> default error handler.
		/// </summary>
		public EventsHelperT()
			: this(RouteErrorsToExceptionProcessor) { }

		/// <summary>
		/// Creates an instance of <code>EventsHelperT</code> with <code>errorHandler</code> error handler.
		/// </summary>
		public EventsHelperT(InvocationErrorHandler errorHandler)
			: this(errorHandler, null) { }

		/// <summary>
		/// The handler is added before SafeInvoke is bound, so a helper built with a handler is
		/// ready to use as soon as construction finishes.
		/// </summary>
		public EventsHelperT(InvocationErrorHandler errorHandler, DelegateT handler)
		{
			if (handler != null)
				add(handler);
			_errorHandler = errorHandler;
			// The dynamic method is bound to this instance as its first argument, so calling
			// SafeInvoke walks this helper's list.
			SafeInvoke = _safeInvoke.CreateDelegate(typeof(DelegateT), this) as DelegateT;
		}

		/// <summary>
		/// returns a number of subscribers
		/// </summary>
		public int InvocationCount
		{
			get
			{
				return _invocationList.Count;
			}
		}

		/// <summary>
		/// Default error handler that routes the exception to ExceptionProcessor.
		/// </summary>
		public static void RouteErrorsToExceptionProcessor(DelegateT source, Exception ex)
		{
			Exceptions.ExceptionProcessor.Instance.ReportException(ex, "EventsHelperT caught an exception while invoking a delegate");
		}

		/// <summary>
		/// Returns read-only list of subscribed delegates.
		/// </summary>
		public IList<DelegateT> GetInvocationList()
		{
			return _invocationList.AsReadOnly();
		}

		/// <summary>
		/// adds a subscriber to the list and recreates the invoker.
		/// </summary>
		public static EventsHelperT<DelegateT> operator +(EventsHelperT<DelegateT> eventsHelper,
			DelegateT handler)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			// A handler targeting this helper is refused, since a subscriber that pointed back at
			// the helper could recurse.
			foreach (Delegate h in (handler as Delegate).GetInvocationList())
				if (h.Target == eventsHelper)
					throw new ArgumentException("EventHandler target is invalid");
			// The original helper is not changed; whoever holds it keeps its old list, which makes
			// swapping the field an atomic update.
			EventsHelperT<DelegateT> newEventHelper = makeCopy(eventsHelper);
			newEventHelper.add(handler);
			return newEventHelper;
		}

		/// <summary>
		/// removes a subscriber from the list and recreates the invoker.
		/// </summary>
		public static EventsHelperT<DelegateT> operator -(EventsHelperT<DelegateT> eventsHelper,
			DelegateT handler)
		{
			// A null handler is not checked here, so subtracting null throws.
			EventsHelperT<DelegateT> newEventHelper = makeCopy(eventsHelper);
			// Each element of a multicast handler is removed individually, by delegate equality.
			foreach (Delegate d in (handler as Delegate).GetInvocationList())
				if (newEventHelper._invocationList.Contains(d as DelegateT))
					newEventHelper._invocationList.Remove(d as DelegateT);
			return newEventHelper;
		}

		/// <summary>
		/// creates a copy of <code>eventsHelper</code> object with invocator recreated
		/// </summary>
		private static EventsHelperT<DelegateT> makeCopy(
			EventsHelperT<DelegateT> eventsHelper)
		{
			// The copy keeps the error handler but gets its own SafeInvoke bound to the new list.
			EventsHelperT<DelegateT> newEventHelper=
				new EventsHelperT<DelegateT>(eventsHelper._errorHandler);
			newEventHelper._invocationList.AddRange(eventsHelper._invocationList);
			return newEventHelper;
		}

		/// <summary>
		/// Adds all subscribers from the delegate to the invocationList
		/// </summary>
		private void add(DelegateT handler)
		{
			// Duplicates are skipped, so adding the same handler twice leaves just one call per
			// invocation.
			foreach (Delegate d in (handler as Delegate).GetInvocationList())
				if (!_invocationList.Contains(d as DelegateT))
					_invocationList.Add(d as DelegateT);
		}

		/// <summary>
		/// route exceptions from delegates to errorHandler.
		/// </summary>
		protected virtual void OnError(object source, Exception ex)
		{
			// With a null error handler, exceptions from subscribers are swallowed without a
			// trace.
			if (_errorHandler != null)
				_errorHandler(source as DelegateT, ex);
		}

		/// <summary>
		/// The delegate type is checked once per closed generic type; a bad DelegateT makes the
		/// type initializer fail, so every use of it throws TypeInitializationException.
		/// </summary>
		static EventsHelperT()
		{
			_delegateType = typeof(DelegateT);
			_helperType = typeof(EventsHelperT<DelegateT>);
			_listType = typeof(List<DelegateT>);
			_itemProperty = _listType.GetProperty("Item");
			_countProperty = _listType.GetProperty("Count");
			_dlgtInvoke = _delegateType.GetMethod("Invoke");
			_hlprOnError = _helperType.GetMethod("OnError", BindingFlags.NonPublic | BindingFlags.Instance);
			_hlprInvocationList = _helperType.GetField("_invocationList", BindingFlags.NonPublic | BindingFlags.Instance);
			// The Invoke lookup comes before this check, so a DelegateT without Invoke fails with
			// a null reference instead of this message.
			if (!_delegateType.IsSubclassOf(typeof(Delegate)))
				throw new ArgumentException("DelegateT should be type of System.Delegate");
			// A void return is required because the generated loop discards nothing from the stack
			// after each call.
			if (_dlgtInvoke.ReturnType != typeof(void))
				throw new ArgumentException("Return type of the DelegateT should be System.Void");
			foreach (ParameterInfo param in _dlgtInvoke.GetParameters())
				if (param.IsOut || param.ParameterType.IsByRef)
					throw new ArgumentException("Output parameters not supported");
			List<Type> list = new List<Type>();
			// Argument 0 of the generated method is the helper instance, followed by the
			// delegate's own parameters in order.
			list.Add(_helperType);
			list.AddRange(Array.ConvertAll<ParameterInfo, Type>(_dlgtInvoke.GetParameters(),
				delegate(ParameterInfo param) { return param.ParameterType; }));
			_safeInvoke = generateInvoke(list);
		}

		private static DynamicMethod _safeInvoke;
		private static Type _delegateType;
		private static Type _helperType;
		private static Type _listType;
		private static PropertyInfo _itemProperty;
		private static PropertyInfo _countProperty;
		private static MethodInfo _dlgtInvoke;
		private static MethodInfo _hlprOnError;
		private static FieldInfo _hlprInvocationList;
		private static DynamicMethod generateInvoke(List<Type> paramsList)
		{
			// The true flag skips visibility checks, so the IL can read the private
			// _invocationList field and call the protected OnError.
			DynamicMethod dynInvoke = new DynamicMethod("$SafeInvoke",
				_dlgtInvoke.ReturnType, paramsList.ToArray(),
				_helperType, true);
			ILGenerator ilGenerator = dynInvoke.GetILGenerator();

			ilGenerator.DeclareLocal(_listType); //0
			ilGenerator.DeclareLocal(typeof(int)); //1
			ilGenerator.DeclareLocal(typeof(Exception)); //2

			Label lblExceptionBlockBegin = ilGenerator.DefineLabel();
			Label lblCheckIndex = ilGenerator.DefineLabel();

			// List<T> localDelegates = _invocationList;
			ilGenerator.Emit(OpCodes.Ldarg_0);
			// The list reference is read once into a local, so the loop goes through one list
			// object for the whole call.
			ilGenerator.Emit(OpCodes.Ldfld, _hlprInvocationList);
			ilGenerator.Emit(OpCodes.Stloc_0);

			// int i=0;
			ilGenerator.Emit(OpCodes.Ldc_I4_0);
			ilGenerator.Emit(OpCodes.Stloc_1);
			// goto lblCheckIndex;
			ilGenerator.Emit(OpCodes.Br_S, lblCheckIndex);
			// lblExceptionBlockBegin:
			ilGenerator.MarkLabel(lblExceptionBlockBegin);
			// try {
			ilGenerator.BeginExceptionBlock();
			// localDelegates[i] as DelegateT
			ilGenerator.Emit(OpCodes.Ldloc_0);
			ilGenerator.Emit(OpCodes.Ldloc_1);
			ilGenerator.Emit(OpCodes.Callvirt, _itemProperty.GetGetMethod());

			// (DelegateT args)
			for (uint i = 1; i < paramsList.Count; i++)
			{
				// Ldarg_S takes a one-byte index; beyond that the long-form Ldarg is needed.
				if (i < 255)
					ilGenerator.Emit(OpCodes.Ldarg_S, (byte)i);
				else
					ilGenerator.Emit(OpCodes.Ldarg, (long)i);
			}

			// delegateItem.Invoke(args);
			ilGenerator.Emit(OpCodes.Callvirt, _dlgtInvoke);
			// } catch(Exception exception) {
			ilGenerator.BeginCatchBlock(typeof(System.Exception));
			// ex = exception;
			ilGenerator.Emit(OpCodes.Stloc_2);
			// this.OnError(localDelegates[i], ex);
			ilGenerator.Emit(OpCodes.Ldarg_0);
			// The failing delegate is loaded again by index, since the value from inside the try
			// is gone from the stack once the catch begins.
			ilGenerator.Emit(OpCodes.Ldloc_0);
			ilGenerator.Emit(OpCodes.Ldloc_1);
			ilGenerator.Emit(OpCodes.Callvirt, _itemProperty.GetGetMethod());
			ilGenerator.Emit(OpCodes.Ldloc_2);
			ilGenerator.Emit(OpCodes.Callvirt, _hlprOnError);
			// }
			ilGenerator.EndExceptionBlock();

			// i++;
			ilGenerator.Emit(OpCodes.Ldloc_1);
			ilGenerator.Emit(OpCodes.Ldc_I4_1);
			ilGenerator.Emit(OpCodes.Add);
			ilGenerator.Emit(OpCodes.Stloc_1);
			// lblCheckIndex:
			ilGenerator.MarkLabel(lblCheckIndex);
			// if(index<localsDelegates.Count) goto lblExceptionBlockBegin;
			ilGenerator.Emit(OpCodes.Ldloc_1);
			ilGenerator.Emit(OpCodes.Ldloc_0);
			ilGenerator.Emit(OpCodes.Callvirt, _countProperty.GetGetMethod());
			// The count is re-read each pass, and the loop starts at the check so an empty list
			// runs no calls.
			ilGenerator.Emit(OpCodes.Blt_S, lblExceptionBlockBegin);
			// return;
			ilGenerator.Emit(OpCodes.Ret);

			return dynInvoke;
		}
	}
}
