// Stand-in for DevExpress.Mvvm's POCO view models (not served by any registry): ViewModelSource
// builds, at run time, a subclass that raises PropertyChanged from virtual property setters, calls
// OnXxxChanged after a change, exposes an XxxCommand for each public method, and supports services
// and a parent view model.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DevExpress.Mvvm.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class POCOViewModelAttribute : Attribute
    {
    }
}

namespace DevExpress.Mvvm.POCO
{
    public static class ViewModelSource
    {
        static readonly Dictionary<Type, Type> _Proxies = new Dictionary<Type, Type>();
        static ModuleBuilder _Module;

        public static T Create<T>(Expression<Func<T>> constructorExpression) where T : class
        {
            var newExpression = (NewExpression)constructorExpression.Body;
            var args = newExpression.Arguments
                .Select(a => Expression.Lambda<Func<object>>(Expression.Convert(a, typeof(object))).Compile()())
                .ToArray();
            var parameterTypes = newExpression.Constructor.GetParameters().Select(p => p.ParameterType).ToArray();
            return (T)GetProxyType(typeof(T)).GetConstructor(parameterTypes).Invoke(args);
        }

        static Type GetProxyType(Type baseType)
        {
            lock (_Proxies)
            {
                Type proxy;
                if (!_Proxies.TryGetValue(baseType, out proxy))
                    _Proxies[baseType] = proxy = BuildProxyType(baseType);
                return proxy;
            }
        }

        static Type BuildProxyType(Type baseType)
        {
            if (_Module == null)
                _Module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("POCOViewModels"), AssemblyBuilderAccess.Run).DefineDynamicModule("POCOViewModels");
            var type = _Module.DefineType(baseType.Name + "_" + _Proxies.Count, TypeAttributes.Public | TypeAttributes.Class, baseType);
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            foreach (var constructor in baseType.GetConstructors(all).Where(c => c.IsPublic || c.IsFamily || c.IsFamilyOrAssembly))
            {
                var parameterTypes = constructor.GetParameters().Select(p => p.ParameterType).ToArray();
                var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameterTypes).GetILGenerator();
                for (int i = 0; i <= parameterTypes.Length; i++)
                    il.Emit(OpCodes.Ldarg, (short)i);
                il.Emit(OpCodes.Call, constructor);
                il.Emit(OpCodes.Ret);
            }

            foreach (var property in baseType.GetProperties(all))
            {
                var getter = property.GetGetMethod(true);
                var setter = property.GetSetMethod(true);
                if (getter == null || setter == null || !setter.IsVirtual || setter.IsFinal || setter.IsPrivate || setter.IsAssembly)
                    continue;
                var access = setter.IsPublic ? MethodAttributes.Public : MethodAttributes.Family;
                var method = type.DefineMethod(setter.Name, access | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName, typeof(void), new[] { property.PropertyType });
                var il = method.GetILGenerator();
                var end = il.DefineLabel();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, getter);
                if (property.PropertyType.IsValueType)
                    il.Emit(OpCodes.Box, property.PropertyType);
                il.Emit(OpCodes.Ldarg_1);
                if (property.PropertyType.IsValueType)
                    il.Emit(OpCodes.Box, property.PropertyType);
                il.Emit(OpCodes.Call, typeof(object).GetMethod("Equals", new[] { typeof(object), typeof(object) }));
                il.Emit(OpCodes.Brtrue, end);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Call, setter);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, typeof(POCOHelper).GetMethod("RaisePropertyChanged"));
                var onChanged = baseType.GetMethod("On" + property.Name + "Changed", all, null, Type.EmptyTypes, null);
                if (onChanged != null && !onChanged.IsPrivate)
                {
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Callvirt, onChanged);
                }
                il.MarkLabel(end);
                il.Emit(OpCodes.Ret);
            }

            foreach (var method in baseType.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (method.IsSpecialName || method.DeclaringType.Assembly == typeof(ViewModelSource).Assembly || method.DeclaringType == typeof(object)
                    || (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task)) || method.GetParameters().Length > 1
                    || baseType.GetProperty(method.Name + "Command") != null)
                    continue;
                var getter = type.DefineMethod("get_" + method.Name + "Command", MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, typeof(ICommand), Type.EmptyTypes);
                var il = getter.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, method.Name);
                il.Emit(OpCodes.Call, typeof(POCOHelper).GetMethod("GetCommand"));
                il.Emit(OpCodes.Ret);
                type.DefineProperty(method.Name + "Command", PropertyAttributes.None, typeof(ICommand), null).SetGetMethod(getter);
            }

            if (!typeof(INotifyPropertyChanged).IsAssignableFrom(baseType))
            {
                Implement(type, typeof(INotifyPropertyChanged), "add_PropertyChanged", "AddPropertyChanged");
                Implement(type, typeof(INotifyPropertyChanged), "remove_PropertyChanged", "RemovePropertyChanged");
            }
            if (!typeof(ISupportServices).IsAssignableFrom(baseType))
                Implement(type, typeof(ISupportServices), "get_ServiceContainer", "GetServiceContainer");
            if (!typeof(ISupportParentViewModel).IsAssignableFrom(baseType))
            {
                Implement(type, typeof(ISupportParentViewModel), "get_ParentViewModel", "GetParentViewModel");
                Implement(type, typeof(ISupportParentViewModel), "set_ParentViewModel", "SetParentViewModel");
            }
            return type.CreateType();
        }

        static void Implement(TypeBuilder type, Type interfaceType, string interfaceMethodName, string helperName)
        {
            var interfaceMethod = interfaceType.GetMethod(interfaceMethodName);
            if (!type.GetInterfaces().Contains(interfaceType))
                type.AddInterfaceImplementation(interfaceType);
            var parameterTypes = interfaceMethod.GetParameters().Select(p => p.ParameterType).ToArray();
            var method = type.DefineMethod(interfaceType.Name + "." + interfaceMethodName,
                MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                interfaceMethod.ReturnType, parameterTypes);
            var il = method.GetILGenerator();
            for (int i = 0; i <= parameterTypes.Length; i++)
                il.Emit(OpCodes.Ldarg, (short)i);
            il.Emit(OpCodes.Call, typeof(POCOHelper).GetMethod(helperName));
            il.Emit(OpCodes.Ret);
            type.DefineMethodOverride(method, interfaceMethod);
        }
    }

    /// <summary>
    /// What the generated subclasses call: the state of each POCO view model is kept beside it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class POCOHelper
    {
        class State
        {
            public PropertyChangedEventHandler PropertyChanged;
            public ServiceContainer ServiceContainer;
            public object ParentViewModel;
            public readonly Dictionary<string, ICommand> Commands = new Dictionary<string, ICommand>();
        }

        static readonly ConditionalWeakTable<object, State> _States = new ConditionalWeakTable<object, State>();

        static State GetState(object viewModel)
        {
            return _States.GetValue(viewModel, x => new State());
        }

        public static void RaisePropertyChanged(object viewModel, string propertyName)
        {
            var bindable = viewModel as BindableBase;
            if (bindable != null)
                bindable.RaisePropertyChangedInternal(propertyName);
            else
                GetState(viewModel).PropertyChanged?.Invoke(viewModel, new PropertyChangedEventArgs(propertyName));
        }

        public static void AddPropertyChanged(object viewModel, PropertyChangedEventHandler handler)
        {
            GetState(viewModel).PropertyChanged += handler;
        }

        public static void RemovePropertyChanged(object viewModel, PropertyChangedEventHandler handler)
        {
            GetState(viewModel).PropertyChanged -= handler;
        }

        public static ServiceContainer GetServiceContainer(object viewModel)
        {
            var state = GetState(viewModel);
            return state.ServiceContainer ?? (state.ServiceContainer = new ServiceContainer(viewModel));
        }

        public static object GetParentViewModel(object viewModel)
        {
            return GetState(viewModel).ParentViewModel;
        }

        public static void SetParentViewModel(object viewModel, object parentViewModel)
        {
            GetState(viewModel).ParentViewModel = parentViewModel;
        }

        public static ICommand GetCommand(object viewModel, string methodName)
        {
            var commands = GetState(viewModel).Commands;
            ICommand command;
            if (!commands.TryGetValue(methodName, out command))
                commands[methodName] = command = new MethodCommand(viewModel, methodName);
            return command;
        }

        /// <summary>
        /// Runs the method of that name; CanExecute asks CanXxx where there is one.
        /// </summary>
        class MethodCommand : ICommand
        {
            readonly object _ViewModel;
            readonly MethodInfo _Execute;
            readonly MethodInfo _CanExecute;

            public MethodCommand(object viewModel, string methodName)
            {
                _ViewModel = viewModel;
                _Execute = viewModel.GetType().GetMethods().First(m => m.Name == methodName && m.GetParameters().Length <= 1);
                _CanExecute = viewModel.GetType().GetMethod("Can" + methodName, BindingFlags.Instance | BindingFlags.Public);
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            static object[] Arguments(MethodInfo method, object parameter)
            {
                return method.GetParameters().Length == 0 ? new object[0] : new[] { parameter };
            }

            public bool CanExecute(object parameter)
            {
                return _CanExecute == null || (bool)_CanExecute.Invoke(_ViewModel, Arguments(_CanExecute, parameter));
            }

            public void Execute(object parameter)
            {
                _Execute.Invoke(_ViewModel, Arguments(_Execute, parameter));
            }
        }
    }

    public static class POCOViewModelExtensions
    {
        public static T GetService<T>(this object viewModel, string key = null) where T : class
        {
            return ((ISupportServices)viewModel).ServiceContainer.GetService<T>(key);
        }

        public static void RaisePropertyChanged<T, TProperty>(this T viewModel, Expression<Func<T, TProperty>> propertyExpression)
        {
            POCOHelper.RaisePropertyChanged(viewModel, ((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
