/*
 * Interface for telling a view manager that the user has signed in or out.
 */
namespace UnifiedGUI.DordeRio.Model
{
  interface IViewManager
  {
    void SignedIn();
    void SignedOut();
  }
}
