/*
 * Helpers that search the WPF tree around an element, either upward for an ancestor or downward
 * for descendants, selected by type and optionally by Name. Parent searches use the visual parent
 * and fall back to the logical Parent property when the visual lookup throws. Child searches walk
 * visual children depth first, visiting each child before its own descendants. Most helpers report
 * no match, a null argument or a thrown exception as null instead of raising an error; the list
 * helpers return null rather than an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.Util
{
    internal class VisualUtil
    {
        /// <summary>
        /// Returns the nearest ancestor of type T, never d itself. Each step takes the visual
        /// parent and recurses upward until a match is found or the parent chain ends.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject d) where T : DependencyObject
        {
            // Ends the recursion: once the chain runs past the root, the parent passed in is null.
            if (d == null) return null;
            try
            {
                DependencyObject p = VisualTreeHelper.GetParent(d);
                if (p != null && p is T)
                {
                    return p as T;
                }
                else
                {
                    // Recursing with a null p also returns null through the check at the top, so
                    // reaching the root yields null.
                    T parentP = FindVisualParent<T>(p);
                    if(parentP!=null)
                    {
                        return parentP;
                    }
                    else 
                    
                    {
                        return null;
                    }
                }
            }
            catch
            {
                // Reached when the visual lookup throws. The search then steps through the logical
                // Parent of a FrameworkElement or FrameworkContentElement, and the next level
                // tries the visual lookup again. Any other kind of element ends the search with
                // null.
                if (d is FrameworkElement)
                {
                    FrameworkElement p = (FrameworkElement)d;
                    {
                        if (p.Parent is T)
                        {
                            return p.Parent as T;
                        }
                        else
                        {
                            return FindVisualParent<T>(p.Parent);
                        }
                    }
                }
                else if (d is FrameworkContentElement)
                {
                    FrameworkContentElement p = (FrameworkContentElement)d;
                    {
                        if (p.Parent is T)
                        {
                            return p.Parent as T;
                        }
                        else
                        {
                            return FindVisualParent<T>(p.Parent);
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Finds the nearest ancestor of type T whose Name equals name. It jumps from one T
        /// ancestor to the next, so ancestors of other types are never compared by name.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject d, string name) where T : DependencyObject
        {
            DependencyObject node = d;
            while (true)
            {
                // A T ancestor whose name does not match becomes the next starting point, so the
                // search continues above it.
                DependencyObject p = (DependencyObject)FindVisualParent<T>(node);
                if (p == null)
                {
                    return null;
                }
                else if (p is FrameworkElement)
                {
                    if (((FrameworkElement)p).Name == name)
                    {
                        return p as T;
                    }
                }
                else if (p is FrameworkContentElement)
                {
                    if (((FrameworkContentElement)p).Name == name)
                    {
                        return p as T;
                    }
                }
                else
                {
                    return null;
                }
                node = p;
            }
        }

        /// <summary>
        /// Returns the first descendant of type T in depth-first order. For example, when the first
        /// child is a Grid that holds a T and the second child is itself a T, the one inside the
        /// Grid is returned, because a child's subtree is searched before its next sibling.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject d) where T : DependencyObject
        {
            if (d == null) return null;

            try
            {
                // The bound count - 1 with <= works like < count; with no children the loop does
                // not run and null is returned.
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(d) - 1; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(d, i);
                    if (child != null && child is T)
                    {
                        return child as T;
                    }
                    else
                    {
                        T childchild = FindVisualChild<T>(child);
                        if (childchild != null)
                        {
                            return childchild;
                        }
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first descendant of type T whose Name equals name, in the same depth-first
        /// order as the untyped search.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject d, string name) where T : DependencyObject
        {
            if (d == null) return null;

            try
            {
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(d) - 1; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(d, i);
                    if (child != null && child is T)
                    {
                        if (child is FrameworkElement)
                        {
                            if (((FrameworkElement)child).Name == name)
                            {
                                return child as T;
                            }
                        }
                        else if (child is FrameworkContentElement)
                        {
                            if (((FrameworkContentElement)child).Name == name)
                            {
                                return child as T;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }

                    {
                        T childchild = FindVisualChild<T>(child, name);
                        if (childchild != null)
                        {
                            return childchild;
                        }
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Collects every descendant of type T whose Name equals name, in depth-first order. The
        /// result is null when nothing matches, never an empty list, so callers must check for null
        /// before counting items.
        /// </summary>
        public static List<T> FindVisualChilds<T>(DependencyObject d, string name) where T : DependencyObject
        {
            if (d == null) return null;
            // The list is created only when the first match arrives, which is why no match yields
            // null.
            List<T> list = null;
            try
            {
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(d) - 1; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(d, i);
                    if (child != null && child is T)
                    {
                        if (child is FrameworkElement)
                        {
                            if (((FrameworkElement)child).Name == name && child is T)
                            {
                                if (list == null)
                                {
                                    list = new List<T>();
                                }
                                list.Add(child as T);
                            }
                        }
                        else if (child is FrameworkContentElement)
                        {
                            if (((FrameworkContentElement)child).Name == name && child is T)
                            {
                                if (list == null)
                                {
                                    list = new List<T>();
                                }
                                list.Add(child as T);
                            }
                        }
                        else
                        {
                            return list;
                        }
                    }
                    {
                        // Matches from deeper levels are appended after the child itself, so a T
                        // nested inside another T is also included.
                        List<T> childlist = FindVisualChilds<T>(child, name);
                        if (childlist != null)
                        {
                            if (list == null)
                            {
                                list = new List<T>();
                            }
                            list.AddRange(childlist);
                        }
                    }
                }
                return list;
            }
            catch
            {
                return list;
            }
        }
        /// <summary>
        /// Collects every descendant of type T regardless of name, in depth-first order, with each
        /// matching parent ahead of its own matching descendants. It returns null when there are
        /// none.
        /// </summary>
        public static List<T> FindVisualChilds<T>(DependencyObject d) where T : DependencyObject
        {
            if (d == null) return null;
            List<T> list = null;
            try
            {
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(d) - 1; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(d, i);
                    if (child != null && child is T)
                    {
                        if (child is FrameworkElement)
                        {
                            if (child is T)
                            {
                                if (list == null)
                                {
                                    list = new List<T>();
                                }
                                list.Add(child as T);
                            }
                        }
                        else if (child is FrameworkContentElement)
                        {
                            if (child is T)
                            {
                                if (list == null)
                                {
                                    list = new List<T>();
                                }
                                list.Add(child as T);
                            }
                        }
                        else
                        {
                            return list;
                        }
                    }
                    {
                        List<T> childlist = FindVisualChilds<T>(child);
                        if (childlist != null)
                        {
                            if (list == null)
                            {
                                list = new List<T>();
                            }
                            list.AddRange(childlist);
                        }
                    }
                }
                return list;
            }
            catch
            {
                return list;
            }
        }

        /// <summary>
        /// Counts only the canvas's direct children of type T, not deeper descendants; passing a
        /// null canvas throws rather than returning zero.
        /// </summary>
        public static int CountSpecificChildren<T>(Canvas canvas) where T : UIElement
        {
            return canvas.Children.OfType<T>().Count();
        }
    }
}
