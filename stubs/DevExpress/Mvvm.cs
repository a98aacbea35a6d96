// A stand-in for DevExpress WPF, which no registry here serves: only the members this module
// uses. Here: the notification service contract and ViewModelSource, whose generated subclass
// (Castle DynamicProxy) hands out the services that a view registered and calls OnXChanged()
// after a virtual property X is set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Castle.DynamicProxy;

namespace DevExpress.Mvvm
{
    public enum NotificationResult
    {
        Activated,
        UserCanceled,
        TimedOut,
        ApplicationHidden,
        Dropped
    }

    public interface INotification
    {
        Task<NotificationResult> ShowAsync();
    }

    public interface INotificationService
    {
        INotification CreateCustomNotification(object viewModel);
    }

    /// <summary>
    /// The services that views registered, the latest first; a generated view model hands them out.
    /// </summary>
    internal static class ServiceRegistry
    {
        private static readonly List<object> Services = new List<object>();

        public static void Register(object service)
        {
            lock (Services)
            {
                Services.Remove(service);
                Services.Add(service);
            }
        }

        public static object Find(Type serviceType)
        {
            lock (Services)
            {
                return Services.LastOrDefault(serviceType.IsInstanceOfType);
            }
        }
    }
}

namespace DevExpress.Mvvm.POCO
{
    public static class ViewModelSource
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        /// <summary>
        /// Builds a generated subclass of T with the expression's constructor arguments, then
        /// applies the expression's member assignments to it.
        /// </summary>
        public static T Create<T>(Expression<Func<T>> constructorExpression) where T : class
        {
            var init = constructorExpression.Body as MemberInitExpression;
            var construction = (init != null) ? init.NewExpression : (NewExpression)constructorExpression.Body;
            var arguments = construction.Arguments.Select(Evaluate).ToArray();
            var viewModel = (T)Generator.CreateClassProxy(typeof(T), arguments, new PocoInterceptor());
            foreach (var assignment in init?.Bindings.Cast<MemberAssignment>() ?? Enumerable.Empty<MemberAssignment>())
            {
                ((PropertyInfo)assignment.Member).SetValue(viewModel, Evaluate(assignment.Expression));
            }
            return viewModel;
        }

        private static object Evaluate(Expression expression)
        {
            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }

        private class PocoInterceptor : IInterceptor
        {
            private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            public void Intercept(IInvocation invocation)
            {
                var method = invocation.Method;
                var property = method.IsSpecialName ? invocation.TargetType.GetProperty(method.Name.Substring(4), InstanceMembers) : null;
                if (property != null && method.Name.StartsWith("get_") && property.PropertyType.IsInterface && !property.CanWrite)
                {
                    invocation.ReturnValue = ServiceRegistry.Find(property.PropertyType);
                    if (invocation.ReturnValue != null)
                    {
                        return;
                    }
                }
                invocation.Proceed();
                if (property != null && method.Name.StartsWith("set_"))
                {
                    var changed = invocation.TargetType.GetMethod("On" + property.Name + "Changed", InstanceMembers, null, Type.EmptyTypes, null);
                    changed?.Invoke(invocation.InvocationTarget, null);
                }
            }
        }
    }
}
