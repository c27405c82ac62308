// The command and notification bases are TDPManager's own classes, compiled into this program too.
global using RelayCommand = TDPManager.MVVM.RelayCommand;
global using PropertyNotifyBase = DordeRio.MVVM.PropertyNotifyBase;
