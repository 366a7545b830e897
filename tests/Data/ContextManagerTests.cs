/*
 * Tests the object context managers. The HTTP-context and session managers run inside WebHost,
 * which is created in an ASP.NET application domain and called across the domain boundary. Each
 * WebHost method returns an array of flags, and the facts compare it with an all-true array. The
 * static and scoped managers are run directly in the test domain. Both sides use WebHost.Disposed
 * to tell whether a context has been released.
 */
using System;
using System.Data.Objects;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using ProjectBase.Business.ObjectContextManagement;
using Xunit;

namespace Tests.Data
{
    // Mono's System.Web replaces the process's configuration system once a request is built, after which
    // ObjectContext's constructor (it reads AppSettings) fails outside a hosted application: so the HTTP
    // managers run in an ASP.NET application domain made by ApplicationHost.
    public class WebHost : MarshalByRefObject
    {
        /// <summary>
        /// A context counts as disposed when reading Connection throws ObjectDisposedException or
        /// returns null. Any other exception propagates to the caller.
        /// </summary>
        public static bool Disposed(ObjectContext context)
        {
            try { return context.Connection == null; }
            catch (ObjectDisposedException) { return true; }
        }

        /// <summary>
        /// Builds a minimal request for the root URL and attaches the session container when one is
        /// given. It installs the request as HttpContext.Current and returns it, so each call
        /// replaces the previous current request.
        /// </summary>
        private static HttpContext Request(HttpSessionStateContainer session = null)
        {
            var http = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            if (session != null) SessionStateUtility.AddHttpSessionStateToContext(http, session);
            return HttpContext.Current = http;
        }

        /// <summary>
        /// The flags, in order: one context per request, a new context for a new request, the
        /// second request's context disposed by Dispose, the first request's context left
        /// undisposed, and a usable new context after Dispose.
        /// </summary>
        public bool[] HttpContextManager()
        {
            Request();
            var manager = new HttpContextObjectContextManager<ShopContext>();
            var first = manager.ObjectContext;
            var same = first == manager.ObjectContext;
            // Replaces HttpContext.Current, so the next read has to yield a context for this new
            // request.
            Request();
            var second = manager.ObjectContext;
            manager.Dispose();
            var next = manager.ObjectContext;
            return new[] { same, first != second, Disposed(second), !Disposed(first), next != null && !Disposed(next) };
        }

        public bool[] SessionManager()
        {
            // The same container is attached to both requests below, so they share one session
            // state collection.
            var session = new HttpSessionStateContainer("s1", new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            var manager = new SessionObjectContextManager<ShopContext>();
            Request(session);
            var first = manager.ObjectContext;
            // A new request that carries the same session must return the context already held for
            // that session.
            Request(session);
            var same = first == manager.ObjectContext;
            manager.Dispose();
            return new[] { same, Disposed(first), first != manager.ObjectContext };
        }

        /// <summary>
        /// Clears HttpContext.Current so the constructor runs with no request. The expected
        /// InvalidOperationException yields true; a constructor that succeeds yields false.
        /// </summary>
        public bool RefusedOutsideARequest()
        {
            HttpContext.Current = null;
            try { new HttpContextObjectContextManager<ShopContext>(); return false; }
            catch (InvalidOperationException) { return true; }
        }
    }

    public class ContextManagerTests
    {
        /// <summary>
        /// Created once, when ContextManagerTests is first used. Every HTTP fact calls through this
        /// cross-domain proxy.
        /// </summary>
        private static readonly WebHost web = CreateWebHost();

        // ApplicationHost loads the host type from the application's bin folder only.
        private static WebHost CreateWebHost()
        {
            // A unique temp folder is the application's physical path, so separate runs never
            // share a bin link.
            var app = Path.Combine(Path.GetTempPath(), "webhost-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            // Links the test output folder as the application's bin through the external ln
            // command. WaitForExit ensures the link exists before the host domain tries to load
            // WebHost from it.
            Process.Start("ln", string.Format("-s \"{0}\" \"{1}/bin\"", AppDomain.CurrentDomain.BaseDirectory, app)).WaitForExit();
            return (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", app);
        }

        [Fact]
        public void HttpContextManager_KeepsOneContextPerRequestAndDisposesIt()
        {
            // Each position matches one flag of WebHost.HttpContextManager, so the first false
            // entry shows which expectation failed.
            Assert.Equal(new[] { true, true, true, true, true }, web.HttpContextManager());
        }

        [Fact]
        public void HttpContextManager_RefusesToRunOutsideARequest()
        {
            Assert.True(web.RefusedOutsideARequest());
        }

        [Fact]
        public void SessionManager_KeepsOneContextPerSessionAcrossRequests()
        {
            Assert.Equal(new[] { true, true, true }, web.SessionManager());
        }

        [Fact]
        public void StaticManager_SharesOneContextAcrossInstances()
        {
            var one = new StaticObjectContextManager<ShopContext>();
            var context = one.ObjectContext;
            Assert.Same(context, new StaticObjectContextManager<ShopContext>().ObjectContext);

            // A separate manager instance disposes the shared context. The first instance must
            // then hand out a new context, which shows the context is shared between instances.
            new StaticObjectContextManager<ShopContext>().Dispose();
            Assert.True(WebHost.Disposed(context));
            Assert.NotSame(context, one.ObjectContext);
            one.Dispose();
        }

        [Fact]
        public void ScopedManager_PrefersTheScopeContextAndDisposesOnlyItsOwn()
        {
            var manager = new ScopedObjectContextManager<ShopContext>();
            var own = manager.ObjectContext;
            ShopContext outer, inner;
            using (new ObjectContextScope<ShopContext>())
            {
                outer = manager.ObjectContext;
                Assert.NotSame(own, outer);
                using (new ObjectContextScope<ShopContext>())
                {
                    inner = manager.ObjectContext;
                    Assert.NotSame(outer, inner);
                }
                Assert.True(WebHost.Disposed(inner));
                Assert.Same(outer, manager.ObjectContext);
                // Disposing the manager inside a scope must leave the scope's context alive and
                // release only the manager's own context.
                manager.Dispose();
                Assert.False(WebHost.Disposed(outer));
            }
            // Ending the outer scope disposes outer. own was released by manager.Dispose above, so
            // the manager now creates a new context.
            Assert.True(WebHost.Disposed(outer));
            Assert.True(WebHost.Disposed(own));
            Assert.NotSame(own, manager.ObjectContext);
        }
    }
}
