// Plain stand-in for the Visual WebGUI framework (Gizmox.WebGUI), written for this project: only
// the types and members the web UI (telvoTia) uses, with no renderer. This file holds the
// Gizmox.WebGUI.Common namespaces: link parameters, the session / context / event / gateway
// interfaces, gateway references and resource handles.

using System.IO;
using System.Web;
using Gizmox.WebGUI.Common.Interfaces;

namespace Gizmox.WebGUI.Common
{
    /// <summary>How Link.Open opens a link; Target is the browser window name, e.g. "_self".</summary>
    public class LinkParameters
    {
        public string Target { get; set; }
    }
}

namespace Gizmox.WebGUI.Common.Interfaces
{
    /// <summary>The per-session bag of values, with the session's logged-on state.</summary>
    public interface ISession
    {
        object this[string key] { get; set; }
        bool IsLoggedOn { get; set; }
    }

    /// <summary>The context of a request: its session, the ASP.NET request and redirection.</summary>
    public interface IContext
    {
        HttpContext HttpContext { get; }
        ISession Session { get; }
        void Redirect(string url);
    }

    /// <summary>An event the client sent to a component; Type names it.</summary>
    public interface IEvent
    {
        string Type { get; }
    }

    /// <summary>A component that answers gateway requests, e.g. file downloads.</summary>
    public interface IGatewayComponent
    {
        void ProcessRequest(IContext objContext, string strAction);
    }
}

namespace Gizmox.WebGUI.Common.Gateways
{
    /// <summary>
    /// The address of one action of a gateway component. Its text form is the URL Link.Open
    /// records; the browser fetching it would make the framework call
    /// Component.ProcessRequest(context, Action).
    /// </summary>
    public class GatewayReference
    {
        public GatewayReference(IGatewayComponent component, string action)
        {
            Component = component;
            Action = action;
        }

        public IGatewayComponent Component { get; private set; }
        public string Action { get; private set; }

        public override string ToString()
        {
            return "gateway/" + Component.GetType().Name + "/" + Action;
        }
    }
}

namespace Gizmox.WebGUI.Common.Resources
{
    /// <summary>A resource (image, icon) named by its file.</summary>
    public abstract class ResourceHandle
    {
        public string File { get; set; }
    }

    public class IconResourceHandle : ResourceHandle
    {
    }

    /// <summary>A file the user uploaded through an OpenFileDialog.</summary>
    public class HttpPostedFileHandle
    {
        private readonly byte[] content;

        public HttpPostedFileHandle(string postedFileName, byte[] content)
        {
            PostedFileName = postedFileName;
            this.content = content;
        }

        /// <summary>The file name as the browser sent it.</summary>
        public string PostedFileName { get; private set; }

        public int ContentLength
        {
            get { return content.Length; }
        }

        public void SaveAs(string fileName)
        {
            File.WriteAllBytes(fileName, content);
        }
    }
}
