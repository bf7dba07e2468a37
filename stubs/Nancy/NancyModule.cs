// Small replacement of Nancy's module API (NancyModule with Post<T> routes, Context.Request.Body) for the
// uploader service's REST route; not the real Nancy.
using System;
using System.Collections.Generic;
using System.IO;

namespace Nancy
{
    /// <summary>
    /// A module declares its routes in its constructor; the host makes a new module for every request.
    /// </summary>
    public abstract class NancyModule
    {
        internal readonly List<Route> Routes = new List<Route>();

        public NancyContext Context { get; internal set; }

        public Request Request => Context?.Request;

        protected void Post<T>(string path, Func<dynamic, T> action)
        {
            Routes.Add(new Route("POST", path, parameters => action(parameters)));
        }
    }

    internal class Route
    {
        public Route(string method, string path, Func<object, object> handler)
        {
            Method = method;
            Path = path;
            Handler = handler;
        }

        public string Method { get; }
        public string Path { get; }
        public Func<object, object> Handler { get; }
    }

    public class NancyContext
    {
        public Request Request { get; internal set; }
    }

    public class Request
    {
        public string Method { get; internal set; }
        public string Path { get; internal set; }
        public Stream Body { get; internal set; }
    }
}
