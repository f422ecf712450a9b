using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http.Routing;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.ASPNet.Security;
using PelsaVik.Services.Common.Security;


namespace PelsaVik.Services.Common.ASPNet
{
    //--------------------------------------------------------------------
    /// <summary>
    /// The Link Service facilitates the adding of links
    /// to resources that are included in a passed in collection.
    /// </summary>
    //--------------------------------------------------------------------
    public abstract class LinkService<TResource> where TResource : HypermediaResource
    {
        /// <summary>
        /// Route name passed to UrlHelper.Link; it has to match a route registered under this name,
        /// or no link can be built.
        /// </summary>
        protected const string DefaultApi = "DefaultApi";

        /// <summary>
        ///  Reference to the Type of the implementing controller. This is used to pull
        /// attributes to determine authorization levels.
        /// </summary>
        protected readonly Type ControllerType;

        /// <summary>
        /// Name of the controller it can be passed into the LinkService constructor if it differs from the 
        /// name of the controller type
        /// </summary>
        private readonly string _controllerName;


        /// <summary>
        /// Claims
        /// </summary>
        protected readonly IEnumerable<Claim> Claims;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controllerType">type of the controller associated with this set of resources.</param> 
        /// <param name="url">Url helper to build canonical link references.</param> 
        /// <param name="claims">Used for authorization of links</param> 
        /// <param name="controllerName">the name of the controller. If this is NOT passed in the controller name is inferred from class name</param>
        protected LinkService(Type controllerType, UrlHelper url, IEnumerable<Claim> claims, string controllerName)
        {
            ControllerType = controllerType;
            Claims = claims;
            _controllerName = controllerName;
            BaseUrl = url;
        }

        public UrlHelper BaseUrl { get; private set; }

        /// <summary>
        /// Adds links to a collection of resource objects.
        /// </summary>
        /// <param name="resources">Resource objects to which links will be added.</param>
        /// <returns>Copy of the hypermedia resources including the added links.</returns>
        public virtual Task<IEnumerable<TResource>> AddLinks(IEnumerable<TResource> resources)
        {
            // The sequence is enumerated once, and an array is reused as it is, so links are added
            // to the caller's own instances and the same array is returned.
            var resourceArray = resources as TResource[] ?? resources.ToArray();

            foreach (var resource in resourceArray)
            {
                // The returned task is not awaited, so an override of the single-resource overload
                // has to finish its work before it returns.
                AddLinks(resource);
            }
            return Task.FromResult((IEnumerable<TResource>)resourceArray);
        }

        /// <summary>
        /// Adds links to a single resource objects.
        /// </summary>
        /// <returns>Copy of the hypermedia resource including the added links.</returns>
        public virtual Task<TResource> AddLinks(TResource resource)
        {
            // The self link has to be set first, because the Update and Delete links reuse
            // resource.HRef as their target.
            AddSelfLink(resource);
            AddUpdateLink(resource);
            AddDeleteLink(resource);
            return Task.FromResult(resource);
        }

        /// <summary>
        /// Adds a 'self' link to a collection resource.
        /// </summary>
        /// <param name="resource">Resource object to which a link will be added.</param>
        /// <returns>Copy of the hypermedia resource including the added links.</returns>
        public Task<CollectionResponseResource<TResource>> AddLinks(CollectionResponseResource<TResource> resource)
        {
            AddSelfLink(resource);
            // The collection itself only gets a self link; Update and Delete links are added to
            // each value.
            AddLinks(resource.Values);
            return Task.FromResult(resource);
        }


        protected virtual void AddSelfLink(HypermediaResource resource, DateTime? validFrom = null)
        {
            // A given controller name overrides the controller route value; when none was given,
            // no controller value is passed and the route has to supply it.
            if (_controllerName != null)
                resource.HRef = BaseUrl.Link(DefaultApi, new { id = resource.LinkId, validFrom, controller = _controllerName });
            else
                resource.HRef = BaseUrl.Link(DefaultApi, new { id = resource.LinkId, validFrom });
        }

        /// <summary>
        /// Adds an 'Update' link when the caller holds the required privileges.
        /// </summary>
        /// <param name="resource">the resource that will test for a link and add it if authorized</param>
        protected virtual void AddUpdateLink(HypermediaResource resource)
        {
            // Null means no controller method declares "Update", so no link is added; a declared
            // method with no privilege attributes yields an empty list, which still goes to
            // HasPrivilege.
            var requiredPrivileges = GetRequiredPrivileges("Update");

            if (requiredPrivileges != null && AuthorizePrivilege.HasPrivilege(Claims, requiredPrivileges))
            {
                resource.Links.Add(new LinkResource(resource.HRef, "Update", HttpVerb.Put));
            }
        }

        /// <summary>
        /// Adds a 'Delete' link when the caller holds the required privileges.
        /// </summary>
        /// <param name="resource">the resource that will test for a link and add it if authorized</param>
        protected virtual void AddDeleteLink(HypermediaResource resource)
        {
            var requiredPrivileges = GetRequiredPrivileges("Delete");

            if (requiredPrivileges != null && AuthorizePrivilege.HasPrivilege(Claims, requiredPrivileges))
            {
                resource.Links.Add(new LinkResource(resource.HRef, "Delete", HttpVerb.Delete));
            }
        }

        /// <summary>
        /// this searches the controller methods for the given link relation along with any authorize attributes and returns
        /// a list of privileges required to activate this link. Null if no method declares the relation.
        /// </summary>
        /// <param name="relation"></param>
        /// <returns>a list of privileges, null if no method declares the relation.</returns>
        private IEnumerable<Privilege> GetRequiredPrivileges(string relation)
        {
            // Reflection runs again for every resource and relation. Only public methods are
            // searched, and the first method found with a matching relation wins; reflection does
            // not guarantee the method order. Relation names are compared case-sensitively.
            foreach (var method in ControllerType.GetMethods())
            {
                var relationAttribs = method.GetCustomAttributes<LinkRelationAttribute>(true);
                foreach (var attrib in relationAttribs)
                {
                    if (attrib.Relation == relation)
                    {
                        var privAttribs = method.GetCustomAttributes<AuthorizePrivilegeAttribute>();
                        // Every AuthorizePrivilege attribute on the method adds a privilege. The
                        // query is lazy and runs when HasPrivilege enumerates it.
                        return privAttribs.Select(p => p.RequiredPrivilege);
                    }
                }
            }
            return null;
        }

    }
}
