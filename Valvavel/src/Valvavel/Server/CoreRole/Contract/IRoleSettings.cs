/*
 * Declares a settings contract that exposes only a read-only active flag.
 */
using System;

namespace Valvavel.Server.CoreRole.Contract
{
    public interface IRoleSettings
    {
        Boolean IsActive { get; }
    }
}
