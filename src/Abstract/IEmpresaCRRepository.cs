/*
 * Contract exposing the stored issuing companies as a read-only sequence.
 */
using Model.Entities;
using System.Collections.Generic;

namespace Model.Abstract
{
    public interface IEmpresaCRRepository
    {
        IEnumerable<Empresa> Empresas { get; }
    }
}
