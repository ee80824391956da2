/* placeholder: issue 4 */
