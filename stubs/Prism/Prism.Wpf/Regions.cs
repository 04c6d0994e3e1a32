// Stand-in for Prism's regions (Prism is not served by NuGet), written from this program's calls:
// a control marked with RegionManager.RegionName receives the views registered for that name.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null));

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        private readonly IContainerProvider _container;
        private readonly Dictionary<string, ContentControl> _regions = new Dictionary<string, ContentControl>();
        private readonly Dictionary<string, List<Type>> _pendingViews = new Dictionary<string, List<Type>>();

        public RegionManager(IContainerProvider container)
        {
            _container = container;
        }

        /// <summary>Finds the region hosts in the element's logical tree and fills them with the views registered so far.</summary>
        public void AttachRegions(DependencyObject root)
        {
            string name = GetRegionName(root);
            // Only ContentControl hosts become regions, and only those in the logical tree when
            // this runs; Prism also adapts ItemsControl and Selector hosts and keeps finding
            // regions added later.
            if (name != null && root is ContentControl host)
            {
                _regions[name] = host;
                if (_pendingViews.TryGetValue(name, out var types))
                {
                    _pendingViews.Remove(name);
                    foreach (var type in types) Show(host, type);
                }
            }
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                if (child is DependencyObject element)
                {
                    AttachRegions(element);
                }
            }
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (_regions.TryGetValue(regionName, out var host))
            {
                Show(host, viewType);
            }
            else
            {
                if (!_pendingViews.TryGetValue(regionName, out var types))
                {
                    _pendingViews[regionName] = types = new List<Type>();
                }
                types.Add(viewType);
            }
            return this;
        }

        private void Show(ContentControl host, Type viewType)
        {
            object view = _container.Resolve(viewType);
            ViewModelLocator.AutoWire(view);
            // Each view replaces the host's content, so the last view registered for a region is
            // shown; Prism's content-control region keeps every view and activates the first.
            host.Content = view;
        }
    }
}
