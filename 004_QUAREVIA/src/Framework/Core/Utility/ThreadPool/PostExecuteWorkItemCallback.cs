/*
 * Callback given the IWorkItemResult of a work item; CallToPostExecute flags name the cases it is
 * wanted in.
 */
namespace QUAREVIA.Framework.Core.Utility.ThreadPool
{
    public delegate void PostExecuteWorkItemCallback(IWorkItemResult wir);
}
