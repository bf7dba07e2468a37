// Small replacement of Nancy.Hosting.Self.NancyHost over HttpListener: serves the routes of every NancyModule
// found in the loaded assemblies; not the real Nancy.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Nancy.Hosting.Self
{
    public class NancyHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Type[] moduleTypes;

        public NancyHost(params Uri[] baseUris)
        {
            foreach (var uri in baseUris)
                listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
            // Like Nancy, only assemblies that reference Nancy are searched for modules.
            var nancy = typeof(NancyModule).Assembly.GetName().Name;
            moduleTypes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic && assembly.GetReferencedAssemblies().Any(reference => reference.Name == nancy))
                .SelectMany(GetTypes)
                .Where(type => typeof(NancyModule).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                .ToArray();
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "NancyHost" }.Start();
        }

        public void Stop()
        {
            if (listener.IsListening)
                listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        private static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null).ToArray();
            }
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext http)
        {
            var response = http.Response;
            try
            {
                var body = new MemoryStream();
                http.Request.InputStream.CopyTo(body);
                body.Position = 0;
                var request = new Request { Method = http.Request.HttpMethod, Path = http.Request.Url.AbsolutePath, Body = body };

                foreach (var moduleType in moduleTypes)
                {
                    var module = (NancyModule)Activator.CreateInstance(moduleType);
                    var route = module.Routes.FirstOrDefault(r => string.Equals(r.Method, request.Method, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(r.Path.TrimEnd('/'), request.Path.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
                    if (route == null)
                        continue;

                    module.Context = new NancyContext { Request = request };
                    var result = route.Handler(new System.Dynamic.ExpandoObject());
                    Write(response, 200, result is string text ? text : new JavaScriptSerializer().Serialize(result), "application/json");
                    return;
                }

                Write(response, 404, "Not found", "text/plain");
            }
            catch (Exception e)
            {
                Write(response, 500, e.Message, "text/plain");
            }
        }

        private static void Write(HttpListenerResponse response, int status, string text, string contentType)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                response.StatusCode = status;
                response.ContentType = contentType;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
