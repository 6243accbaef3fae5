/*
 * Holds no state or behaviour; it is the type the bootstrapper resolves for IShell and shows as
 * the root view.
 */
using System.Net.Http;
using System.Windows;
using Caliburn.Micro;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using DradaTra.Interfaces;

namespace DradaTra
{
    internal class MainWindowViewModel : PropertyChangedBase, IShell
    {
        public MainWindowViewModel()
        {
        }
    }
}
