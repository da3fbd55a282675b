using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using AndroidCtrl.Internal;

namespace AndroidCtrl.Tools;

/// <summary>Combination of mixed helper tools.</summary>
public static class ToolBox
{
    /// <summary>Convert a UNIX chmod notation.</summary>
    /// <param name="chmod">A UNIX chmod notation.</param>
    /// <returns><c>755</c> from <c>rwxr-xr-x</c> and <c>rwxr-xr-x</c> from <c>755</c>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="chmod"/> is <see langword="null"/>.</exception>
    public static string ConvertUnixChmod(string chmod)
    {
        if(chmod is null)
            throw ExFactory.ArgumentNull(nameof(chmod), typeof(string));
        Span<int> id = stackalloc int[4]; // special/owner/group/others
        char[][] c = new char[3][];
        switch(chmod.Length)
        {
            case 4 when int.TryParse(chmod.AsSpan(0, 1), out id[0]) && int.TryParse(chmod.AsSpan(1, 1), out id[1])
                && int.TryParse(chmod.AsSpan(2, 1), out id[2]) && int.TryParse(chmod.AsSpan(3, 1), out id[3]):
                c[0] = new char[] { '-', '-', '-' }; // owner
                c[1] = new char[] { '-', '-', '-' }; // group
                c[2] = new char[] { '-', '-', '-' }; // others
                for(int i = 0; i < 3; i++)
                {
                    switch(id[i + 1])
                    {
                        case 1: // X
                            c[i][2] = 'x';
                            break;
                        case 2: // W-
                            c[i][1] = 'w';
                            break;
                        case 3: // WX
                            c[i][1] = 'w';
                            c[i][2] = 'x';
                            break;
                        case 4: // R--
                            c[i][0] = 'r';
                            break;
                        case 5: // R-X
                            c[i][0] = 'r';
                            c[i][2] = 'x';
                            break;
                        case 6: // RW-
                            c[i][0] = 'r';
                            c[i][1] = 'w';
                            break;
                        case 7: // RWX
                            c[i][0] = 'r';
                            c[i][1] = 'w';
                            c[i][2] = 'x';
                            break;
                    }
                    switch(i)
                    {
                        case 0 when id[0] is 7 or 6 or 5 or 4:
                            c[i][2] = c[i][2] == '-' ? 'S' : 's';
                            continue;
                        case 1 when id[0] is 7 or 6 or 3 or 2:
                            c[i][2] = c[i][2] == '-' ? 'S' : 's';
                            continue;
                        case 2 when id[0] is 7 or 5 or 3 or 1:
                            c[i][2] = c[i][2] == '-' ? 'T' : 't';
                            continue;
                    }
                }
                return new string(c[0]) + new string(c[1]) + new string(c[2]);
            case 9:
                c[0] = chmod.Substring(0, 3).ToCharArray();
                c[1] = chmod.Substring(3, 3).ToCharArray();
                c[2] = chmod.Substring(6, 3).ToCharArray();
                for(int i = 0; i < 3; i++) // owner, group, others
                {
                    for(int j = 0; j < 3; j++) // read, write, execute
                    {
                        switch(c[i][j])
                        {
                            case 'r':
                                id[i + 1] += 4;
                                continue;
                            case 'w':
                                id[i + 1] += 2;
                                continue;
                            case 'x':
                                id[i + 1] += 1;
                                continue;
                            case 's':
                                id[0] += 4 / (i + 1);
                                id[i + 1] += 1;
                                continue;
                            case 'S':
                                id[0] += 4 / (i + 1);
                                continue;
                            case 't':
                                id[0]++;
                                id[i + 1]++;
                                continue;
                            case 'T':
                                id[0]++;
                                continue;
                        }
                    }
                }
                return string.Concat(id[0], id[1], id[2], id[3]);
        }
        return string.Empty;
    }

    /// <summary>Converts an enum to an entity string.</summary>
    /// <param name="enum">The enum.</param>
    public static string GetEnumString<T>(this T @enum)
        where T : struct, Enum
        => @enum.GetName().ToLowerInvariant();

    /// <summary>Get the main executable path of the process.</summary>
    public static string GetProcessPath(string processName)
    {
        if(TryGetProcess(processName, out Process? process))
            return process.MainModule!.FileName;
        return null;
    }

    /// <summary>Check whether the process is running or not.</summary>
    /// <param name="processName">Name of the process.</param>
    /// <returns><see langword="true"/> if process is exist; otherwise <see langword="false"/>.</returns>
    public static bool ProcessAlive(string processName) => ProcessAlive(processName, false);

    /// <summary>Checks if the process is running based on the file path or process name.</summary>
    /// <param name="processName">Path or name of the process.</param>
    /// <param name="isPath">Determine whether the <paramref name="processName"/> is path or name.</param>
    /// <returns><see langword="true"/> if process is exist; otherwise <see langword="false"/>.</returns>
    public static bool ProcessAlive(string processName, bool isPath)
    {
        if(!isPath)
            return Process.GetProcessesByName(processName).Length > 0;
        FileInfo fileInfo = new(processName);
        if(!fileInfo.Exists)
            return false;
        foreach(Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(fileInfo.Name)))
        {
            if(process.MainModule?.FileName == fileInfo.FullName)
                return true;
        }
        return false;
    }

    /// <summary>Check whether the process is running or not (based on PID).</summary>
    /// <returns><see langword="true"/> if process is exist; otherwise <see langword="false"/>.</returns>
    public static bool ProcessAlive(int pid)
    {
        try
        {
            return Process.GetProcessById(pid).Id == pid;
        }
        catch(ArgumentException)
        {
            return false;
        }
    }

    /// <summary>Kill any process with the specified name.</summary>
    /// <remarks>Process filter is used by name.</remarks>
    /// <returns><see langword="true"/> if the process is successfully terminated; otherwise <see langword="false"/>.</returns>
    public static bool ProcessKill(string processName) => ProcessKill(processName, false);

    /// <summary>Kill any process with the specified name or path.</summary>
    /// <remarks>Process filter is used by name and path if <paramref name="isPath"/> is <c>true</c>.</remarks>
    /// <param name="processName">Path or name of the process.</param>
    /// <param name="isPath">Determine whether the <paramref name="processName"/> is path or name.</param>
    /// <returns><see langword="true"/> if the process is successfully terminated; otherwise <see langword="false"/>.</returns>
    public static bool ProcessKill(string processName, bool isPath)
    {
        bool state = false;
        if(isPath) // killing by path
        {
            FileInfo fileInfo = new(processName);
            if(!fileInfo.Exists)
                return false;
            foreach(Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(fileInfo.Name)))
            {
                if(process.MainModule?.FileName != fileInfo.FullName)
                    continue;
                process.Kill();
                state = true;
            }
            return state;
        }
        // killing by name
        foreach(Process process in Process.GetProcessesByName(processName))
        {
            if(process.ProcessName != processName)
                continue;
            process.Kill();
            state = true;
        }
        return state;
    }

    /// <summary>Kill any process with the specified PID.</summary>
    /// <returns><see langword="true"/> if the process is successfully terminated; otherwise <see langword="false"/>.</returns>
    public static bool ProcessKill(int pid)
    {
        foreach(Process process in Process.GetProcesses())
        {
            if(process.Id == pid)
            {
                process.Kill();
                return true;
            }
        }
        return false;
    }

    /// <summary>Get the <see cref="Process"/>.</summary>
    /// <remarks>
    /// Used because it does not cancel the operation if an error occurs.<br/>
    /// The <see cref="Process.MainModule"/> value will never be <see langword="null"/> because it is being validated.
    /// </remarks>
    public static bool TryGetProcess(string processName, out Process? process)
    {
        FileInfo fileInfo = new(processName);
        process = null;
        Process[] processes;
        try
        {
            processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(fileInfo.Name));
        }
        catch(InvalidOperationException)
        {
            return false;
        }
        foreach(Process process1 in processes)
        {
            try
            {
                if(process1.MainModule?.FileName is null)
                    continue;
                process = process1;
                return true;
            }
            catch(NotSupportedException)
            {
                continue;
            }
            catch(InvalidOperationException)
            {
                continue;
            }
            catch(Win32Exception)
            {
                continue;
            }
        }
        return false;
    }

    /// <summary>Wrap the string with quotation marks.</summary>
    /// <remarks>Quotation is recognized when starting and ending with <c>'</c> or <c>"</c> is present.</remarks>
    /// <param name="str">Value.</param>
    /// <param name="mode"><c>1</c> for <c>'</c>; <c>2</c> for <c>"</c>.</param>
    /// <param name="noEscape">whether or not to leave the original quote unescaped.</param>
    /// <returns>Quotation is recognized when starting and ending with <c>'</c> or <c>"</c> is present.</returns>
    public static string? Quote(string str, int mode = 1, bool noEscape = true)
    {
        switch(str)
        {
            case { } when string.IsNullOrEmpty(str): break;
            case { } when mode == 1: // single quote
                return "'" + (!noEscape ? str.Replace("'", @"'\''", StringComparison.Ordinal) :
                    str.Replace("'", "'", StringComparison.Ordinal)) + "'";
            case { } when mode == 2: // double quote
                return !noEscape ? "\\\"" + str.Replace("\"", "\\\\\"", StringComparison.Ordinal) + "\\\"" :
                    "\"" + str.Replace("\"", "\\\"", StringComparison.Ordinal) + "\"";
        }
        return str;
    }

    /// <summary>Convert a string value to Boolean.</summary>
    /// <param name="str">A string value.</param>
    /// <returns><see langword="true"/> if the string is a succesful activated; otherwise <see langword="false"/>.</returns>
    public static bool ParseBool(string str)
        => !string.IsNullOrEmpty(str) &&
            Regex.IsMatch(str, @"^\n{0,}(true|on|1)\n{0,}$", RegexOptions.IgnoreCase);
}
