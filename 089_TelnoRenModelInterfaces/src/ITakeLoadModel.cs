/*
 * Loads or imports take files: one file with a callback after loading, several files for one
 * student through an import worker, and an extension check over a set of paths.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using System;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces;

public interface ITakeLoadModel
{
    Task<bool> LoadOrImportTakeFileAsync(string filePath, Action<Take, Student> actionAfterLoadOrImport);

    IDatabaseImportWorker ImportTakeFiles(
        string[] filePaths,
        Student student,
        Action<Take, Student> actionAfterLoadOrImport);

    bool ValidateAllFilesTakeExtension(string[] filePaths);
}
