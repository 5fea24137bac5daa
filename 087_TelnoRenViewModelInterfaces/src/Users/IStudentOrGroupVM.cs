/*
 * A list entry that is either a student or a group. The nullable StudentID and GroupID, together
 * with IsStudent and IsGroup, tell the two apart, and StudentsInGroup holds a group's members as
 * Student entities. Text fields and settable sport and selection flags describe the row.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Users;

public interface IStudentOrGroupVM 
        : IReactiveObject
{
    int? StudentID { get; }
    int? GroupID { get; }
        
    string Name { get; }
        
    string HandednessText { get; }
    string HandicapText { get; }
    string FootLengthText { get; }
    string CenterOfMassZText { get; }
    string Email { get; }
    string ShortenedName { get; }

    StudentDetails StudentDetails { get; }

    bool IsStudent { get; }
    bool IsGroup { get; }

    bool IsSelected { get; set; }

    bool IsGolfRelated { get; set; }
    bool IsSkiJumpRelated { get; set; }
    bool IsBaseballRelated { get; set; }

    bool HasSportsAssociated { get; set; }

    /// <summary>
    /// SelectItemCommand invokes the SelectItemRequested event.
    /// </summary>
    ICommand SelectItemCommand { get; }

    /// <summary>
    /// Typed as a mutable List&lt;Student&gt; rather than a read-only view.
    /// </summary>
    List<Student> StudentsInGroup { get; }

    event Action<IStudentOrGroupVM> SelectItemRequested;
}
