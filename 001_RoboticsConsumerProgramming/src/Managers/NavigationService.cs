/*
 * Navigates between pages while keeping a stack of the pages left behind, so NavigateBack can
 * return to the page shown before the latest NavigateTo.
 */
using Microsoft.AspNetCore.Components;

namespace Robotics.ConsumerProgramming.Managers;

public class NavigationService : IDisposable 
{
    private readonly NavigationManager _navigationManager;
    private readonly Stack<string> _navigationStack;
    
    public NavigationService(NavigationManager navigationManager)
    {
        _navigationManager = navigationManager ?? throw new ArgumentNullException(nameof(navigationManager));
        _navigationStack = new Stack<string>();
    }
    
    public void NavigateTo(string uri)
    {
        // Pushes and navigates when the stack is empty or the current URI does not end with the
        // target. A repeated call for the page already shown adds nothing.
        if(!_navigationStack.TryPeek(out var peekedUri) || !_navigationManager.Uri.EndsWith(uri))
        {
            _navigationStack.Push(_navigationManager.Uri);
            _navigationManager.NavigateTo(uri, false, false);
        }
    }
    
    public void NavigateBack()
    {
        // Does nothing when the stack is empty.
        if(_navigationStack.TryPop(out var previousUri))
        {
            _navigationManager.NavigateTo(previousUri, false, false);
        }
    }

    public void Dispose()
    {
        _navigationStack.Clear();
    }
}
